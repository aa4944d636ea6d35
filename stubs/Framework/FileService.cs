// Stand-in for the file service (NationalInstruments.Skyline.FileIngestion): a service on the
// in-process bus that keeps each file as files/<id>/<name> under the folder it is given. It answers
// the query of available files by id, the server path of a file, receiving a file in packets, and
// sending a file in packets into a workspace, which stores it under a new id. An unknown id answers
// the error FileIngestion.IdNotFound.
using System;
using System.IO;
using System.Linq;
using NationalInstruments.Skyline.FileIngestion.FileIngestionMessages;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Interfaces;

namespace NationalInstruments.Skyline.FileIngestion
{
    public sealed class FileService : IDisposable
    {
        private const string QueueName = "FileIngestion";
        private readonly string _filesFolder;
        private readonly MessageService _messageService = new MessageService(QueueName);
        private readonly MessageSubscriber _subscriber;

        /// <summary>Starts answering on the bus, keeping the files in <paramref name="folder"/>/files/&lt;id&gt;/&lt;name&gt;.</summary>
        public FileService(string folder)
        {
            _filesFolder = Path.Combine(folder, "files");
            Directory.CreateDirectory(_filesFolder);
            _subscriber = new MessageSubscriberBuilder(QueueName).Build(new ConsoleTraceLogger(QueueName));
            _subscriber.RegisterMessageNameCallback(nameof(FileQueryAvailableFilesRequest), QueryAvailableFiles);
            _subscriber.RegisterMessageNameCallback(nameof(FileGetServerPathRequest), GetServerPath);
            _subscriber.RegisterMessageNameCallback(nameof(FileReceiveRequest), Receive);
            _subscriber.RegisterMessageNameCallback(nameof(FileSendRequest), Send);
            _subscriber.RegisterMessageNameCallback(nameof(FilePacketRoutedMessage), ReceivePacket);
        }

        private void QueryAvailableFiles(GenericMessage message)
        {
            var request = message.ToFileQueryAvailableFilesRequest();
            var files = Directory.GetDirectories(_filesFolder)
                .Select(Path.GetFileName)
                .Where(id => request.Id == null || request.Id.Value == id)
                .Select(FindFile)
                .Where(path => path != null)
                .Select(ToMetadata)
                .ToList();
            _messageService.PublishResponse(new FileQueryAvailableFilesResponse(message, files));
        }

        private void GetServerPath(GenericMessage message)
        {
            var request = message.ToFileGetServerPathRequest();
            var path = FindFile(request.FileId);
            _messageService.PublishResponse(path == null
                ? new FileGetServerPathResponse(message, IdNotFound(request.FileId))
                : new FileGetServerPathResponse(message, Path.GetFullPath(path)));
        }

        /// <summary>Answers the receive id, then sends the file in order to the requester's queue and tells it the file is complete.</summary>
        private void Receive(GenericMessage message)
        {
            var request = message.ToFileReceiveRequest();
            var path = FindFile(request.FileId);
            if (path == null)
            {
                _messageService.PublishResponse(new FileReceiveResponse(message, IdNotFound(request.FileId)));
                return;
            }

            var receiveId = Guid.NewGuid().ToString("N");
            _messageService.PublishResponse(new FileReceiveResponse(message, receiveId));
            using (var stream = File.OpenRead(path))
            {
                // An empty file still gets one (empty) packet, which creates it at the requester.
                var packetNumber = 0;
                do
                {
                    var body = new byte[Math.Min(request.PacketSize, stream.Length - stream.Position)];
                    stream.Read(body, 0, body.Length);
                    _messageService.PublishRoutedMessage(new FileReceivePacketRoutedMessage(message, request.FileId, receiveId, packetNumber++, body, false), true);
                }
                while (stream.Position < stream.Length);
            }

            _messageService.PublishRoutedMessage(new FileReceiveCompleteRoutedMessage(message, request.FileId, false), true);
        }

        /// <summary>Creates the file, empty, under a new id; its packets then come to this service's queue.</summary>
        private void Send(GenericMessage message)
        {
            var request = message.ToFileSendRequest();
            var id = Guid.NewGuid().ToString("N");
            var folder = Directory.CreateDirectory(Path.Combine(_filesFolder, id)).FullName;
            File.Create(Path.Combine(folder, request.Metadata["Name"])).Dispose();
            _messageService.PublishResponse(new FileSendResponse(message, id));
        }

        /// <summary>Appends a packet; packets arrive in order on this service's one consumer.</summary>
        private void ReceivePacket(GenericMessage message)
        {
            var packet = message.ToFilePacketRoutedMessage();
            var path = FindFile(packet.Id);
            if (path == null)
            {
                _messageService.PublishResponse(new FilePacketResponse(message, IdNotFound(packet.Id)));
                return;
            }

            using (var stream = new FileStream(path, FileMode.Append))
            {
                stream.Write(packet.Data, 0, packet.Data.Length);
            }

            _messageService.PublishResponse(new FilePacketResponse(message));
        }

        private string FindFile(string id)
        {
            var folder = Path.Combine(_filesFolder, id);
            return Directory.Exists(folder) ? Directory.GetFiles(folder).FirstOrDefault() : null;
        }

        private static FileIngestionMetadata ToMetadata(string path)
        {
            var metadata = new FileIngestionMetadata { Id = Path.GetFileName(Path.GetDirectoryName(path)) };
            metadata.AddProperty("Name", Path.GetFileName(path));
            return metadata;
        }

        private static Error IdNotFound(string id) => new Error(FileIngestionErrorCodes.IdNotFound, id);

        public void Dispose()
        {
            _subscriber.Dispose();
            _messageService.Dispose();
        }
    }
}
