/*
 * Fetches files from a file service into a local cache folder and returns local paths.
 * DownloadOrGetFile first reuses an existing completed copy. It then asks the service for a server
 * path and copies that file directly, and on a SkylineErrorException falls back to a message-bus
 * download whose packets arrive through the ReceivePacket and ReceiveComplete callbacks. The
 * requesting thread and those callbacks share one RequestStatus per file id, kept in
 * _currentlyActiveDownloads under _lockObj. TrySetConfiguration sets the cache folder and, when
 * caching is on, starts a LocalFileCacheCleaner that AddedLocalFile tells about every completed
 * file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using NationalInstruments.Skyline.FileIngestion.FileIngestionMessages;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using NationalInstruments.Skyline.SkylineMessageLibrary.ConfigurationMessages;
using NationalInstruments.Skyline.SkylineUtilities;

namespace NationalInstruments.Skyline.TDMReader
{
    public class FileFetcher : IDisposable, IFileFetcher
    {
        /// <summary>
        /// Maps a file id to the status of its message-bus download. It is only touched under
        /// _lockObj, and at most one download per id can be registered at a time.
        /// </summary>
        private readonly Dictionary<string, RequestStatus> _currentlyActiveDownloads = new Dictionary<string, RequestStatus>();
        private ManagedServiceBase _service;
        private ITraceLogger _traceLogger;
        private readonly TracePoint _tracePoint;
        private readonly object _lockObj = new object();
        private readonly string _instanceId = new Guid().ToString();
        private string _outputDirectory;
        private bool _useLocalFileCache;
        /// <summary>
        /// Limits only the synchronous service requests; waiting for packets uses its own 5-second
        /// windows.
        /// </summary>
        private int _timeoutMs;
        private LocalFileCacheCleaner _localFileCacheCleaner;
        /// <summary>
        /// Static, so the folder last configured with caching on is shared by every FileFetcher.
        /// Until then, or when caching is off, files go to the system temp path.
        /// </summary>
        private static string LocalCachePath { get; set; } = Path.GetTempPath();

        public FileFetcher(ManagedServiceBase service, ITraceLogger traceLogger, Int32 timeoutMS)
        {
            _timeoutMs = timeoutMS;
            _service = service;
            _traceLogger = traceLogger;
            _tracePoint = _traceLogger.MakeTracePoint("FileFetcherDebugging");

            // Callbacks are registered before TrySetConfiguration runs, so one that fires early
            // uses the default LocalCachePath and sees caching as off.
            Subscribe(_service.InstanceSubscriber);
        }

        public Error TrySetConfiguration(List<SectionKeyValues> sections, string configurationName)
        {
            var tdmReaderSection = ConfigurationManagerService.GetSection(sections, "TDMReader");
            var outputFolder = ConfigurationManagerService.GetValue(tdmReaderSection, "OutputPath", "Data");

            // A relative OutputPath, including the default Data, is resolved under the application
            // data directory; a rooted one is used as is.
            if (!Path.IsPathRooted(outputFolder))
            {
                outputFolder = Path.Combine(SkylinePathConstants.ApplicationDataDirectory, outputFolder);
            }

            // Disk caching is enabled unless explicitly disabled
            _useLocalFileCache = string.Equals(ConfigurationManagerService.GetValue(tdmReaderSection, "UseLocalFileCache", true.ToString()), true.ToString(), StringComparison.OrdinalIgnoreCase);

            // The cache folder is OutputPath/<subfolder>/LocalFileCache, where the subfolder comes
            // from the configuration-qualified TDMReaderLocalFileCacheDirectory key and defaults
            // to the service's configuration-qualified name.
            _outputDirectory = Path.Combine(outputFolder, ConfigurationManagerService.GetValue(tdmReaderSection, ManagedServiceBase.GetFullName("TDMReaderLocalFileCacheDirectory", configurationName), ManagedServiceBase.GetFullName(_service.ServiceName, configurationName)), "LocalFileCache");
            // The folder is created even when caching is off, though only the cached case points
            // LocalCachePath at it.
            PathUtilities.CreateDirectory(_outputDirectory);
            // Only a UseLocalFileCache value equal to "True", ignoring case, enables caching. In
            // that case any previous cleaner is disposed before a new one is created and asked for
            // a first pass.
            if (_useLocalFileCache)
            {
                LocalCachePath = _outputDirectory;
                _localFileCacheCleaner?.Dispose();
                _localFileCacheCleaner = new LocalFileCacheCleaner(LocalCachePath, _traceLogger);
                _localFileCacheCleaner?.Cleanup();
            }

            _traceLogger.Log(_tracePoint, "OutputFolder for local file caching: " + _outputDirectory);
            
            // Always returns null, whatever the configuration contains.
            return null;
        }

        private void Subscribe(MessageSubscriber instanceSubscriber)
        {
            instanceSubscriber.RegisterMessageNameCallback("FileReceivePacketRoutedMessage",
                ReceivePacket);
            instanceSubscriber.RegisterMessageNameCallback("FileReceiveCompleteRoutedMessage",
                ReceiveComplete);
            instanceSubscriber.RegisterMessageNameCallback("FileDeletedBroadcast",
                ReceiveFileDeleted);
        }

        private void ReceiveFileDeleted(GenericMessage genericMessage)
        {
            var fileDeletedBroadcast = genericMessage.ToFileDeletedBroadcast();
            FileDeleted(fileDeletedBroadcast.Metadata.Id);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "I want protection against exceptions")]
        private void FileDeleted(string id)
        {
            // Only cached files outlive their use, so with caching off there is nothing to remove.
            if (_useLocalFileCache)
            {
                string localCopyPath = null;

                try
                {
                    // An empty extension yields the bare completed-file name for the id, and the
                    // wildcard below then matches that name under every extension it was fetched
                    // with, e.g. followed by .tdms or by .tdx.
                    localCopyPath = GetDownloadedLocalFileWithDesiredExtension(id, string.Empty);
                    var files = Directory.GetFiles(Path.GetDirectoryName(localCopyPath), Path.GetFileName(localCopyPath) + "*");
                    foreach (var file in files)
                    {
                        DeleteFile(file);
                    }
                }
                catch (Exception e)
                {
                    // Failures such as a missing folder are logged instead of thrown, because this
                    // runs inside a message callback.
                    _traceLogger.Log(_tracePoint, "Failed to enumerate folder to delete locally cached file: " + localCopyPath + ", exception: " + e.ToString());
                }
            }
        }

        private MessageService MessageService => _service.MessageService;

        /// <summary>
        /// Returns the status for id, or null when none is registered. With delete true it also
        /// removes it, so only one caller acts on a completion.
        /// </summary>
        private RequestStatus LookupOrRemoveRequestStatus(string id, bool delete = false)
        {
            lock (_lockObj)
            {
                RequestStatus requestStatus = null;
                if (_currentlyActiveDownloads.TryGetValue(id, out requestStatus) && delete)
                {
                    _currentlyActiveDownloads.Remove(id);
                }
                return requestStatus;
            }
        }

        /// <summary>
        /// With caching on, the file is left for the cache cleaner to evict by size; otherwise it
        /// is removed at once.
        /// </summary>
        public void DoneWithLocalFile(string filePath)
        {
            if (!_useLocalFileCache)
            {
                DeleteFile(filePath);
            }
        }

        /// <summary>
        /// The status is removed before Release, so a repeated completion message finds null.
        /// Releasing this semaphore, whose maximum count is 1, a second time would throw.
        /// </summary>
        private void ReceiveComplete(GenericMessage genericMessage)
        {
            var fileReceiveCompleteRoutedMessage = genericMessage.ToFileReceiveCompleteRoutedMessage();

            //if clean up is true remove the request from active downloads
            var request = LookupOrRemoveRequestStatus(fileReceiveCompleteRoutedMessage.Id, true);

            // set success
            if (request != null)
            {
                request.ProgressOccurred = true;
                // False when the service flagged an error; the waiting thread reads it only after
                // the release below wakes it.
                request.Success = !fileReceiveCompleteRoutedMessage.HasError;

                // signal receive completed
                request.RequestComplete.Release();
            }
        }

        private void ReceivePacket(GenericMessage genericMessage)
        {
            var fileReceivePacketRoutedMessage = genericMessage.ToFileReceivePacketRoutedMessage();

            // Packet 0 truncates any leftover temp file from an earlier attempt and every later
            // packet appends, so the result is only correct when packets are handled in order.
            var mode = fileReceivePacketRoutedMessage.PacketNumber == 0
                    ? FileMode.Create
                    : FileMode.Append;

            // The packet is written even when no download is registered for the id, for example
            // after a timeout removed it.
            using (var fs = File.Open(GetTemporaryFileNameDuringDownload(fileReceivePacketRoutedMessage.Id), mode))
            {
                fs.Write(fileReceivePacketRoutedMessage.Body, 0, fileReceivePacketRoutedMessage.Body.Length);
                fs.Flush();
            }

            var request = LookupOrRemoveRequestStatus(fileReceivePacketRoutedMessage.Id);

            if (request != null)
            {
                // Marks the downloader's current 5-second window as active, so it keeps waiting.
                request.ProgressOccurred = true;
            }

            if (fileReceivePacketRoutedMessage.SendAcknowledgment)
            {
                MessageService.PublishRoutedMessage(
                    new FileReceivePacketAcknowledgmentRoutedMessage(
                        fileReceivePacketRoutedMessage,
                        fileReceivePacketRoutedMessage.ReceiveId,
                        false),
                    true);
            }
        }

        public string GetAlreadyDownloadedFile(string fileId, string desiredExtension)
        {
            // Can we get a local copy
            var filePath = GetDownloadedLocalFileWithDesiredExtension(fileId, desiredExtension);
            // Only the completed-file name is checked, so a partial temp file from an ongoing
            // download is never returned.
            if (File.Exists(filePath))
            {
                _traceLogger.Log(_tracePoint, "File already exists: " + filePath);
                return filePath;
            }
            return null;
        }

        /// <summary>
        /// Only a SkylineErrorException selects the fallback. Any other exception from the direct
        /// copy, and every exception from the fallback, reaches the caller.
        /// </summary>
        public string DownloadOrGetFile(string fileId, string desiredExtension)
        {
            // Can we get a local copy
            var locallyCachedFile = GetAlreadyDownloadedFile(fileId, desiredExtension);
            if (!string.IsNullOrEmpty(locallyCachedFile))
            {
                return locallyCachedFile;
            }

            // If not, start with the direct request, which will fail if not on same node as the file client
            try
            {
                return CopyFileLocallyDirectlyFromFileService(fileId, desiredExtension);
            }
            catch (SkylineErrorException)
            {
                // If couldn't do directly, do indirectly over AMQP
                return DownloadFileUsingAmqp(fileId, desiredExtension);
            }

        }

        /// <summary>
        /// A null reply becomes FileServiceFailed and a reply error is rethrown unchanged. Both are
        /// SkylineErrorException, so DownloadOrGetFile then falls back to the message-bus download.
        /// </summary>
        private string CopyFileLocallyDirectlyFromFileService(string fileId, string desiredExtension)
        {
            var serverPathRequest = new FileGetServerPathRequest(fileId);

            var response = MessageService.PublishSynchronousMessage(serverPathRequest, _timeoutMs);
            if (response == null)
            {
                throw new SkylineErrorException(new Error(TDMReaderErrorCodes.FileServiceFailed));
            }
            if (response.HasError)
            {
                throw new SkylineErrorException(response.Error);
            }
            var serverPathResponse = response.ToFileGetServerPathResponse();

            // Now copy to local temp dir
            string desiredFile = GetDownloadedLocalFileWithDesiredExtension(fileId, desiredExtension);
            try
            {
                CopyFileAllowingDeleteOfSource(serverPathResponse.Path, desiredFile);
                // Reported to the cleaner only after the copy finished, so the size it adds is
                // final.
                AddedLocalFile(desiredFile);
            }
            catch (IOException)
            {
                // A partly written copy is removed so GetAlreadyDownloadedFile cannot later return
                // it as complete.
                DeleteFile(desiredFile);
                throw new SkylineErrorException(new Error(TDMReaderErrorCodes.DownloadFailed, fileId));
            }

            return desiredFile;
        }

        /// <summary>
        /// The cleaner exists exactly when caching is on, since TrySetConfiguration sets both
        /// together; before that this does nothing.
        /// </summary>
        public void AddedLocalFile(string path)
        {
            if (_useLocalFileCache)
            {
                _localFileCacheCleaner.AddFile(path);
            }
        }


        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "srcFile and destFile are disposed only once. This warning is not easy to make disappear.")]
        private static void CopyFileAllowingDeleteOfSource(string source, string destination)
        {
            // Removes any earlier copy first; File.Delete does not throw when the file is absent.
            File.Delete(destination);

            const int BufferSize = 1 << 20; /* 1 MB */
            var buff = new byte[BufferSize];
            // The encoding has no effect on this raw byte copy.
            var enc = System.Text.Encoding.UTF8;

            // FileShare.Delete lets others delete or rename the source while it is read, and the
            // destination is opened exclusively. The readers and writers leave their streams open,
            // and each stream is closed by its own using.
            using (var srcFile = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete, BufferSize))
                using (var byteIn = new BinaryReader(srcFile, enc, true))
                    using (var destFile = new FileStream(destination, FileMode.Create, FileAccess.Write, FileShare.None, BufferSize))
                        using (var byteOut = new BinaryWriter(destFile, enc, true))
                        {
                            for (;;)
                            {
                                // Read returns at most BufferSize bytes and 0 only at end of file;
                                // e.g. a 2.5 MB source takes passes of 1 MB, 1 MB and 0.5 MB, then
                                // 0.
                                var length = byteIn.Read(buff, 0, BufferSize);
                                if (length == 0)
                                {
                                    break; /* EOF */
                                }
                                byteOut.Write(buff, 0, length);
                            }
                        }
        }

        private string DownloadFileUsingAmqp(string fileId, string desiredExtension)
        {

            var fileReceiveRequest = new FileReceiveRequest(fileId, 1 << 20);
            string fetchedFile;

            // Disposed only after the finally below has unregistered it, so callbacks that look up
            // the id afterwards get null instead of a disposed semaphore.
            using (var requestStatus = new RequestStatus())
            {
                lock (_lockObj)
                {
                    // Registered before the request is sent so packets arriving at once
                    // already find the status; Add throws if the same file id is already
                    // downloading, before the finally below could remove that download's status.
                    _currentlyActiveDownloads.Add(fileId, requestStatus);
                }

                try
                {
                    var response = MessageService.PublishSynchronousMessage(fileReceiveRequest, _timeoutMs);

                    if (response == null)
                    {
                        throw new SkylineErrorException(new Error(TDMReaderErrorCodes.FileServiceFailed));
                    }
                    if (response.HasError)
                    {
                        throw new SkylineErrorException(response.Error);
                    }

                    bool isComplete; //if true download completed, false if timed out

                    // Wait for complete. If progress is seen, keep waiting
                    do
                    {
                        // Waits in 5-second windows. A window that times out ends the wait unless
                        // a packet arrived during it; the loop condition then clears
                        // ProgressOccurred, the assignment yields false, so the test is true, and
                        // it waits again. E.g. packets every 3 s keep it waiting, while 5 s
                        // without a packet after the reply, or after a window with progress, ends
                        // in a timeout. _timeoutMs plays no part here.
                        isComplete = requestStatus.RequestComplete.WaitOne(5000);
                    } while (!isComplete && requestStatus.ProgressOccurred && (requestStatus.ProgressOccurred = false) == false);

                    if (!isComplete)
                    {
                        // Timed out
                        DeleteFile(GetTemporaryFileNameDuringDownload(fileId));
                        _traceLogger.Log(_tracePoint, "Didn't get file. Timed out getting: " + fileId);

                        throw new SkylineErrorException(new Error(TDMReaderErrorCodes.DownloadTimedOut, fileId));
                    }

                    // A completion flagged with an error also leaves only a partial temp file,
                    // which is discarded.
                    if (!requestStatus.Success)
                    {
                        DeleteFile(GetTemporaryFileNameDuringDownload(fileId));
                        _traceLogger.Log(_tracePoint, "didn't get complete notification: " + fileId);
                        throw new SkylineErrorException(new Error(TDMReaderErrorCodes.DownloadFailed, fileId));
                    }
                }
                finally
                {
                    // Unregisters the id on every exit; after a completion it is already gone and
                    // this returns null.
                    LookupOrRemoveRequestStatus(fileId, true);
                }
            }

            // Renames the finished temp file only after the status is gone. Both names are built
            // from fileId, so this finds the packets' file only when packet messages carried that
            // same Id.
            fetchedFile = this.MoveTempFile(fileId, desiredExtension);
            AddedLocalFile(fetchedFile);
            return fetchedFile;
        }


        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "I want protection against exceptions")]
        private void DeleteFile(string filePath)
        {
            // Any failure, such as the file being open elsewhere, is logged and swallowed, so
            // cleaning up during an error cannot replace the exception being thrown.
            try
            {
                File.Delete(filePath);
            }
            catch
            {
                _traceLogger.Log(_tracePoint, "Failed to delete: " + filePath);
            }
        }


        private string MoveTempFile(string fileId, string desiredExtension)
        {
            string destFile = this.GetDownloadedLocalFileWithDesiredExtension(fileId, desiredExtension);
            var tempFile = this.GetTemporaryFileNameDuringDownload(fileId);

            return this.MoveFile(fileId, destFile, tempFile);
        }

        private string MoveFile(string fileId, string destFile, string srcFile)
        {
            try
            {
                // File.Move throws when the destination exists, so an older completed copy is
                // removed first. If that delete fails, the move's IOException becomes
                // DownloadFailed.
                DeleteFile(destFile);
                File.Move(srcFile, destFile);
                return destFile;
            }
            catch (IOException)
            {
                throw new SkylineErrorException(new Error(TDMReaderErrorCodes.DownloadFailed, fileId));
            }
        }


        /// <summary>
        /// Temp names lack the completeFile_ prefix, so an unfinished download never matches the
        /// completed name that GetAlreadyDownloadedFile and FileDeleted look for.
        /// </summary>
        private string GetTemporaryFileNameDuringDownload(string receiveId)
        {
            return GetPathInLocalCache(_instanceId + receiveId, receiveId);
        }

        public string GetDownloadedLocalFileWithDesiredExtension(string fileId, string desiredExtension)
        {
            // E.g. fileId abc with extension .tdms gives completeFile_, then the instance id, then
            // abc.tdms.
            return GetPathInLocalCache("completeFile_" + _instanceId + fileId + desiredExtension, fileId);
        }

        public string GetTempFolderInstanceInCachePath()
        {
            // Each call gives a new folder named temp_ plus 32 hex digits; nothing is created
            // here.
            return Path.Combine(LocalCachePath, "temp_" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// Combines fileName with the cache folder and rejects, with DownloadFailed for id, any
        /// result that resolves outside it.
        /// </summary>
        private static string GetPathInLocalCache(string fileName, string id)
        {
            var path = Path.Combine(LocalCachePath, fileName);
            var basePath = Path.GetFullPath(LocalCachePath);
            // The trailing separator keeps a sibling such as C:\cache2 from passing as inside
            // C:\cache.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) &&
                !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            // E.g. with LocalCachePath C:\cache, a fileName of ..\x resolves to C:\x and is
            // rejected. A rooted fileName replaces the folder in Path.Combine and fails unless it
            // points inside it; case is ignored.
            if (!Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new SkylineErrorException(new Error(TDMReaderErrorCodes.DownloadFailed, id));
            }

            return path;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the cache cleaner is released, and it exists only after a configuration with
            // caching on.
            _localFileCacheCleaner?.Dispose();
        }
    };
}
