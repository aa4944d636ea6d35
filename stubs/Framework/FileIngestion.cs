// Stand-in for the file service's message library
// (NationalInstruments.Skyline.FileIngestion.FileIngestionMessages): the requests, responses and
// routed messages the service exchanges with the file service over the bus.
using System.Collections.Generic;
using NationalInstruments.Skyline.MessageBus;

namespace NationalInstruments.Skyline.FileIngestion.FileIngestionMessages
{
    public enum QueryOperator
    {
        Equals,
        NotEquals,
        Contains,
    }

    public class StringQueryEntry
    {
        public QueryOperator Operation { get; set; }
        public string Value { get; set; }
    }

    public class FileIngestionMetadata
    {
        public string Id { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();

        public void AddProperty(string name, string value) => Properties[name] = value;
    }

    public class FileQueryAvailableFilesRequest : Message
    {
        public FileQueryAvailableFilesRequest()
        {
        }

        public FileQueryAvailableFilesRequest(StringQueryEntry id, StringQueryEntry name, StringQueryEntry extension, StringQueryEntry workspace,
            StringQueryEntry serviceGroup, StringQueryEntry createdBy, StringQueryEntry updatedBy, int skip, int take)
        {
            Id = id;
            Name = name;
            Extension = extension;
            Workspace = workspace;
            ServiceGroup = serviceGroup;
            CreatedBy = createdBy;
            UpdatedBy = updatedBy;
            Skip = skip;
            Take = take;
        }

        public StringQueryEntry Id { get; set; }
        public StringQueryEntry Name { get; set; }
        public StringQueryEntry Extension { get; set; }
        public StringQueryEntry Workspace { get; set; }
        public StringQueryEntry ServiceGroup { get; set; }
        public StringQueryEntry CreatedBy { get; set; }
        public StringQueryEntry UpdatedBy { get; set; }
        /// <summary>Files to skip; 0 for none.</summary>
        public int Skip { get; set; }
        /// <summary>Files to return; 0 for all.</summary>
        public int Take { get; set; }
    }

    public class FileQueryAvailableFilesResponse : ResponseMessage
    {
        public FileQueryAvailableFilesResponse()
        {
        }

        public FileQueryAvailableFilesResponse(IRoutingSource source, List<FileIngestionMetadata> availableFiles) : base(source)
        {
            AvailableFiles = availableFiles;
        }

        public FileQueryAvailableFilesResponse(IRoutingSource source, Error error) : base(source, error)
        {
        }

        public List<FileIngestionMetadata> AvailableFiles { get; set; } = new List<FileIngestionMetadata>();
    }

    public class FileGetServerPathRequest : Message
    {
        public FileGetServerPathRequest()
        {
        }

        public FileGetServerPathRequest(string fileId)
        {
            FileId = fileId;
        }

        public string FileId { get; set; }
    }

    public class FileGetServerPathResponse : ResponseMessage
    {
        public FileGetServerPathResponse()
        {
        }

        public FileGetServerPathResponse(IRoutingSource source, string path) : base(source)
        {
            Path = path;
        }

        public FileGetServerPathResponse(IRoutingSource source, Error error) : base(source, error)
        {
        }

        public string Path { get; set; }
    }

    public class FileReceiveRequest : Message
    {
        public FileReceiveRequest()
        {
        }

        public FileReceiveRequest(string fileId, int packetSize)
        {
            FileId = fileId;
            PacketSize = packetSize;
        }

        public string FileId { get; set; }
        public int PacketSize { get; set; }
    }

    public class FileReceiveResponse : ResponseMessage
    {
        public FileReceiveResponse()
        {
        }

        public FileReceiveResponse(IRoutingSource source, string receiveId) : base(source)
        {
            ReceiveId = receiveId;
        }

        public FileReceiveResponse(IRoutingSource source, Error error) : base(source, error)
        {
        }

        public string ReceiveId { get; set; }
    }

    public class FileReceivePacketRoutedMessage : RoutedMessage
    {
        public FileReceivePacketRoutedMessage()
        {
        }

        public FileReceivePacketRoutedMessage(IRoutingSource source, string id, string receiveId, int packetNumber, byte[] body, bool sendAcknowledgment) : base(source)
        {
            Id = id;
            ReceiveId = receiveId;
            PacketNumber = packetNumber;
            Body = body;
            SendAcknowledgment = sendAcknowledgment;
        }

        public string Id { get; set; }
        public string ReceiveId { get; set; }
        public int PacketNumber { get; set; }
        public byte[] Body { get; set; }
        public bool SendAcknowledgment { get; set; }
    }

    public class FileReceivePacketAcknowledgmentRoutedMessage : RoutedMessage
    {
        public FileReceivePacketAcknowledgmentRoutedMessage()
        {
        }

        public FileReceivePacketAcknowledgmentRoutedMessage(IRoutingSource source, string receiveId, bool hasError) : base(source)
        {
            ReceiveId = receiveId;
            HasError = hasError;
        }

        public string ReceiveId { get; set; }
        public bool HasError { get; set; }
    }

    public class FileReceiveCompleteRoutedMessage : RoutedMessage
    {
        public FileReceiveCompleteRoutedMessage()
        {
        }

        public FileReceiveCompleteRoutedMessage(IRoutingSource source, string id, bool hasError) : base(source)
        {
            Id = id;
            HasError = hasError;
        }

        public string Id { get; set; }
        public bool HasError { get; set; }
    }

    public class FileDeletedBroadcast : Message
    {
        public FileIngestionMetadata Metadata { get; set; }
    }

    public class FileSendRequest : Message
    {
        public FileSendRequest()
        {
        }

        public FileSendRequest(Dictionary<string, string> metadata, bool sendWithPackets, string serverPath, string workspace)
        {
            Metadata = metadata;
            SendWithPackets = sendWithPackets;
            ServerPath = serverPath;
            Workspace = workspace;
        }

        public Dictionary<string, string> Metadata { get; set; }
        public bool SendWithPackets { get; set; }
        public string ServerPath { get; set; }
        public string Workspace { get; set; }
    }

    public class FileSendResponse : ResponseMessage
    {
        public FileSendResponse()
        {
        }

        public FileSendResponse(IRoutingSource source, string id) : base(source)
        {
            Id = id;
        }

        public FileSendResponse(IRoutingSource source, Error error) : base(source, error)
        {
        }

        public string Id { get; set; }
    }

    public class FilePacketRoutedMessage : RoutedMessage
    {
        public FilePacketRoutedMessage()
        {
        }

        public FilePacketRoutedMessage(FileSendResponse source, string id, int sequenceNumber, bool isLastPacket, byte[] data) : base(source)
        {
            Id = id;
            SequenceNumber = sequenceNumber;
            IsLastPacket = isLastPacket;
            Data = data;
        }

        public string Id { get; set; }
        public int SequenceNumber { get; set; }
        public bool IsLastPacket { get; set; }
        public byte[] Data { get; set; }
    }

    public class FilePacketResponse : ResponseMessage
    {
        public FilePacketResponse()
        {
        }

        public FilePacketResponse(IRoutingSource source) : base(source)
        {
        }

        public FilePacketResponse(IRoutingSource source, Error error) : base(source, error)
        {
        }
    }

    public static class FileIngestionMessageExtensions
    {
        public static FileQueryAvailableFilesRequest ToFileQueryAvailableFilesRequest(this GenericMessage message) => message.ConvertTo<FileQueryAvailableFilesRequest>();
        public static FileQueryAvailableFilesResponse ToFileQueryAvailableFilesResponse(this GenericMessage message) => message.ConvertTo<FileQueryAvailableFilesResponse>();
        public static FileGetServerPathRequest ToFileGetServerPathRequest(this GenericMessage message) => message.ConvertTo<FileGetServerPathRequest>();
        public static FileGetServerPathResponse ToFileGetServerPathResponse(this GenericMessage message) => message.ConvertTo<FileGetServerPathResponse>();
        public static FileReceiveRequest ToFileReceiveRequest(this GenericMessage message) => message.ConvertTo<FileReceiveRequest>();
        public static FileReceiveResponse ToFileReceiveResponse(this GenericMessage message) => message.ConvertTo<FileReceiveResponse>();
        public static FileReceivePacketRoutedMessage ToFileReceivePacketRoutedMessage(this GenericMessage message) => message.ConvertTo<FileReceivePacketRoutedMessage>();
        public static FileReceivePacketAcknowledgmentRoutedMessage ToFileReceivePacketAcknowledgmentRoutedMessage(this GenericMessage message) => message.ConvertTo<FileReceivePacketAcknowledgmentRoutedMessage>();
        public static FileReceiveCompleteRoutedMessage ToFileReceiveCompleteRoutedMessage(this GenericMessage message) => message.ConvertTo<FileReceiveCompleteRoutedMessage>();
        public static FileDeletedBroadcast ToFileDeletedBroadcast(this GenericMessage message) => message.ConvertTo<FileDeletedBroadcast>();
        public static FileSendRequest ToFileSendRequest(this GenericMessage message) => message.ConvertTo<FileSendRequest>();
        public static FileSendResponse ToFileSendResponse(this GenericMessage message) => message.ConvertTo<FileSendResponse>();
        public static FilePacketRoutedMessage ToFilePacketRoutedMessage(this GenericMessage message) => message.ConvertTo<FilePacketRoutedMessage>();
    }
}
