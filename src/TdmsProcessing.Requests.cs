/*
 * Builds calculated-result TDMS files from an XY channel query and uploads them to the file
 * service in sequenced packets. It also lists group and channel names with skip/take paging,
 * checks policy actions, and runs a background thread that keeps an HTTP request alive while long
 * work reports progress. Its nested cache class resolves channels against locally cached TDMS
 * copies and fills one grouping's data. That fill first tries a per-channel split path, then a
 * hash-keyed cache fetch, then direct computation, and afterwards stores the result under the
 * hash. Calculated results follow one path: validate the request, strip the output names, write
 * one TDMS group per grouping into a fresh temp folder, upload the file, stamp the returned file
 * id onto each channel specifier, and delete the temp files.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Web;
using NationalInstruments.Skyline.FileFetcherUtilities;
using NationalInstruments.Skyline.FileIngestion.FileIngestionMessages;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Auth;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using NationalInstruments.Skyline.SkylineUtilities;
using NationalInstruments.Skyline.SkylineUtilities.Auth;
using NationalInstruments.Skyline.SkylineUtilities.WebServices;
using NationalInstruments.Skyline.TDMReader.TdmInterface;
using NationalInstruments.Skyline.TDMReader.TDMReaderMessages;
using NationalInstruments.Tdms;

namespace NationalInstruments.Skyline.TDMReader
{
    /// <summary>
    /// TdmsProcessing class that queries.
    /// </summary>
    public partial class TdmsProcessing : IDisposable
    {
        /// <summary>
        /// Tick count of midnight 1 January 1904 UTC, the epoch LabVIEW timestamps count from; held
        /// as ticks so it can be added to or subtracted from DateTime.Ticks values directly.
        /// </summary>
        internal static readonly long LabviewEpoch = new DateTime(1904, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc).Ticks;

        #region Create Calculated Channel
        /// <summary>
        /// Returns the list of written channel specifiers, each carrying the uploaded file id, or
        /// an empty string if no channels were produced. The request's OutputObjectNames are taken
        /// out and cleared on the caller's own request object before the data query runs.
        /// </summary>
        internal object CreateCalculatedResult(TDMReaderQueryDataRequestBody queryDataRequest, string workspaceId, HttpAuthentication authentication, double startMS)
        {
            List<OneChannelSpecifier> channels = null;

            // These shape checks run before the timed section, so a malformed request fails at
            // once and never creates a temp folder.
            if (queryDataRequest.ChannelSpecifications == null || queryDataRequest.ChannelSpecifications.XYChannels == null)
            {
                throw new SkylineException(new Error(TDMReaderErrorCodes.IllegalValue, new[] { "channelSpecifications" }));
            }

            // An empty XYChannels list gets its own error code, separate from a missing one.
            if (queryDataRequest?.ChannelSpecifications?.XYChannels?.Count == 0)
            {
                throw new SkylineException(new Error(WebServicesErrorCodes.NoElementsInJsonArray, new[] { "xyChannels" }));
            }

            // Stays an empty string unless the upload branch below replaces it, so callers get
            // either a string or a List<OneChannelSpecifier>.
            object returnValue = string.Empty;

            // The work runs under ExecuteWithTimeout, which receives startMS; the lambda's token
            // is passed on to the file writer so it can be cancelled.
            ExecuteWithTimeout(startMS, (CancellationToken token) =>
            {
                        // Declared outside the try so the finally block can delete whatever was
                        // created before a failure.
                        string path = string.Empty;
                        string containingDir = string.Empty;
                        try
                        {
                            var channelNames = new List<List<string>>();
                            // Every XY channel needs a DataWindow with OutputObjectNames, or the
                            // call fails with IllegalValue. The names are moved into channelNames
                            // by grouping index and then nulled on the request, so the data query
                            // sees the window without them.
                            foreach (var item in queryDataRequest?.ChannelSpecifications?.XYChannels)
                            {
                                if (item == null || item.DataWindow == null || item.DataWindow.OutputObjectNames == null)
                                {
                                    throw new SkylineException(new Error(TDMReaderErrorCodes.IllegalValue, new[] { "xyChannel" }));
                                }

                                channelNames.Add(item?.DataWindow?.OutputObjectNames);
                                item.DataWindow.OutputObjectNames = null;
                            }

                            // Default file name, replaced only when the first grouping's names
                            // hold a non-empty entry at _createCalculatedResultFileNameIndex. For
                            // example, if that index is 2 and the first list is ["a", "b",
                            // "out.tdms"], the file is named "out.tdms".
                            string name = "CalculatedResult.tdms";
                            var firstNames = channelNames.FirstOrDefault();
                            if (firstNames != null)
                            {
                                if (firstNames.Count > _createCalculatedResultFileNameIndex)
                                {
                                    string tempName = firstNames.ElementAt(_createCalculatedResultFileNameIndex);
                                    if (!string.IsNullOrEmpty(tempName))
                                    {
                                        name = tempName;
                                    }
                                }
                            }

                            // A fresh GUID-named folder per call keeps two calls that ask for the
                            // same file name from touching each other's file.
                            containingDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                            Directory.CreateDirectory(containingDir);
                            // Path.GetFileName drops any directory part of the requested name. The
                            // check then rejects names that still leave the folder: for "..", the
                            // full path resolves to the temp root, whose parent does not equal
                            // containingDir, so IllegalValue is thrown. The comparison ignores
                            // case.
                            string filePath = Path.Combine(containingDir, Path.GetFileName(name));
                            if (!string.Equals(Path.GetDirectoryName(Path.GetFullPath(filePath)), Path.GetFullPath(containingDir), StringComparison.OrdinalIgnoreCase))
                            {
                                throw new SkylineException(new Error(TDMReaderErrorCodes.IllegalValue, new[] { "outputObjectNames" }));
                            }

                            path = filePath;

                            // No status object is passed, so no request keep-alive runs during
                            // this write.
                            CreateCalculatedResultToFile(queryDataRequest, authentication, path, channelNames, null, out channels, token);

                            // The upload happens only when specifiers came back. Each FileId is
                            // then overwritten: the writer set it to the local temp path, and it
                            // now becomes the file service id.
                            if (!string.IsNullOrEmpty(path) && channels != null)
                            {
                                // The file is registered under the bare name, not the temp path.
                                string fileId = UploadFile(workspaceId, path, name, authentication);
                                foreach (OneChannelSpecifier channel in channels)
                                {
                                    channel.FileId = fileId;
                                }

                                returnValue = channels;
                            }
                        }
                        finally
                        {
                            // Runs on success and on failure: the file is deleted first, then the
                            // whole folder recursively, so no temp data outlives the call.
                            if (!string.IsNullOrEmpty(path))
                            {
                                File.Delete(path);
                            }

                            if (!string.IsNullOrEmpty(containingDir))
                            {
                                Directory.Delete(containingDir, recursive: true);
                            }
                        }
            });         

            return returnValue;
        }

        /// <summary>
        /// Two steps: a FileSendRequest carrying only the Name property registers the file and
        /// yields its id, then the content is sent as packets against that id. A null reply becomes
        /// FileServiceFailed; a reply with an error is rethrown with the service's own error.
        /// </summary>
        private string UploadFile(string workspaceId, string path, string name, HttpAuthentication authentication)
        {
            var fileMetaData = new Dictionary<string, string>()
            {
                { NamePropertyName, name },
            };

            FileSendRequest fileSendRequest = new FileSendRequest(fileMetaData, true, string.Empty, workspaceId);
            fileSendRequest.Header.ApiKey = authentication.ApiKey;
            var message = MessageService.PublishSynchronousMessage(fileSendRequest, TimeoutMS);
            if (message == null)
            {
                throw new SkylineException(new Error(TDMReaderErrorCodes.FileServiceFailed));
            }

            if (message.HasError)
            {
                throw new SkylineException(message.Error);
            }

            FileSendResponse fileSendResponse = message.ToFileSendResponse();
            UploadFileInPiecesToFileIngestion(fileSendResponse, path, authentication);
            return fileSendResponse.Id;
        }

        /// <summary>
        /// Sends the file in 1 MiB chunks numbered from 0. The final packet and every tenth packet
        /// (sequence 0, 10, 20, …) go as synchronous messages whose replies are checked. All others
        /// are published as routed messages without waiting. An IOException is turned into
        /// UnableToUploadFile; SkylineExceptions from failed replies pass through unchanged.
        /// </summary>
        private void UploadFileInPiecesToFileIngestion(FileSendResponse response, string filePath, HttpAuthentication authentication)
        {
            int sequenceNum = 0;
            try
            {
                int chunkSize = 1048576;
                long fileSizeInBytes = new FileInfo(filePath).Length;
                const int FilePacketRoutedMessageSkipLoggingHackSendIncrement = 10;

                using (FileStream fileStream = File.Open(filePath, FileMode.Open))
                {
                    byte[] buffer = new byte[chunkSize];
                    // The <= bound makes a zero-byte file still send one packet: at i = 0, 0 +
                    // chunkSize >= 0 marks it last, with zero bytes to read and an empty buffer.
                    // For a 2,621,440-byte file: packet 0 is a full synchronous chunk, packet 1 is
                    // routed, and packet 2 is last with 524,288 bytes and is synchronous.
                    for (long i = 0; i <= fileSizeInBytes; i += chunkSize)
                    {
                        bool logThis = true;
                        // A file of exactly 1,048,576 bytes counts as last on the first pass (0 +
                        // 1,048,576 >= 1,048,576), so it goes as one packet of the full size.
                        bool isLastPacket = i + chunkSize >= fileSizeInBytes;
                        int bytesToRead = chunkSize;

                        if (!isLastPacket)
                        {
                            // Only non-final packets can skip the checked send; the final packet
                            // always keeps logThis true, so its reply is always checked.
                            logThis = (sequenceNum % FilePacketRoutedMessageSkipLoggingHackSendIncrement == 0);
                        }
                        else
                        {
                            bytesToRead = (int)(fileSizeInBytes - i);
                            // The last packet gets an array sized exactly to the remainder, so it
                            // carries no bytes beyond the end of the file.
                            buffer = new byte[bytesToRead];
                        }

                        fileStream.Read(
                        array: buffer,
                        offset: 0,
                        count: bytesToRead);

                        if (logThis)
                        {
                            FilePacketRoutedMessage requestBody = new FilePacketRoutedMessage(response, response.Id, sequenceNum, isLastPacket, buffer);
                            requestBody.Header.ApiKey = authentication.ApiKey;
                            GenericResponse createFileFromPacketsMessage = MessageService.PublishSynchronousMessage(requestBody, TimeoutMS);
                            if (createFileFromPacketsMessage == null)
                            {
                                throw new SkylineException(new Error(TDMReaderErrorCodes.FileServiceFailed));
                            }

                            if (createFileFromPacketsMessage.HasError)
                            {
                                throw new SkylineException(createFileFromPacketsMessage.Error);
                            }
                        }
                        else
                        {
                            MessageService.PublishRoutedMessage(new FilePacketRoutedMessage(response, response.Id, sequenceNum, isLastPacket, buffer), true);
                        }

                        // Leaving here means sequenceNum is not advanced after the final packet,
                        // and the loop's own bound is never the exit path.
                        if (isLastPacket)
                        {
                            break;
                        }

                        ++sequenceNum;
                    }
                }
            }
            catch (IOException)
            {
                throw new SkylineException(new Error(TDMReaderErrorCodes.UnableToUploadFile));
            }
        }

        /// <summary>
        /// Runs the data query for the request's channel specifications, then writes each resulting
        /// grouping's first Y channel into the TDMS file at path. Each grouping becomes its own
        /// group with one channel. Returns path, and via channels one specifier per grouping in
        /// result order.
        /// </summary>
        [SuppressMessage("Globalization", "CA1305:Specify IFormatProvider", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
        internal string CreateCalculatedResultToFile(TDMReaderQueryDataRequestBody queryDataRequest, HttpAuthentication authentication, string path, List<List<string>> channelNames, AsyncStatusResult status, out List<OneChannelSpecifier> channels, CancellationToken token)
        {
            channels = null;
            ReturnedXYDataInternal returnedData = new ReturnedXYDataInternal();

            object metadata;
            // No window is passed here. Any per-channel window still comes from the request, whose
            // output names the caller has already removed.
            FillInDataFromSelection(queryDataRequest.ChannelSpecifications, returnedData, null, authentication, status, token, out metadata);

            int grouping = 0;
            channels = new List<OneChannelSpecifier>();

            foreach (XYDataInternal item in returnedData.Data)
            {
                // Groupings beyond the supplied name lists get null, so they fall back to the
                // default names below.
                List<string> outputNames = channelNames.Count > grouping ? channelNames[grouping] : null;
                string name = "result";
                // The output-name list is indexed only when count is larger than the index, so a
                // short or missing list keeps the defaults.
                int count = ChannelCountFromOptionalList<string>(outputNames);
                if (count > _createCalculatedResultChannelNameIndex)
                {
                    name = outputNames[_createCalculatedResultChannelNameIndex];
                }

                // The group name defaults to the grouping's position ("0", "1", …), and the
                // channel name defaults to "result". FileId is the local path for now;
                // CreateCalculatedResult replaces it after upload.
                OneChannelSpecifier oneChannel = new OneChannelSpecifier()
                {
                    FileId = path,
                    GroupName = grouping.ToString(),
                    ChannelName = name,
                };

                // An empty group-name entry is ignored, leaving the positional name.
                if (count > _createCalculatedResultGroupNameIndex)
                {
                    string groupName = outputNames[_createCalculatedResultGroupNameIndex];
                    if (!string.IsNullOrEmpty(groupName))
                    {
                        oneChannel.GroupName = groupName;
                    }
                }

                // Only the numeric data of the first Y channel is written, as doubles. X data and
                // any further Y channels of the grouping are not stored.
                var dataForOneChannel = new List<ChannelAndOutput>(from x in new ChannelAndOutput[] { new ChannelAndOutput() { DoubleData = item.Y.First().NumericData.ToArray() } } select x);

                // Called once per grouping with the same path and that grouping's group name. The
                // name callback ignores the index and always returns this one channel name.
                CacheDataGroup.WriteToNewTdmsFile(null, dataForOneChannel, oneChannel.FileId, oneChannel.GroupName, (int index) => oneChannel.ChannelName, null, null);
                channels.Add(oneChannel);

                ++grouping;
            }

            return path;
        }

        #endregion

        #region Query Data
        /// <summary>
        /// Query the data from the tdms objects described in the input.
        /// </summary>
        /// <param name="queryDataRequest">Request describing the data sets to query.</param>
        /// <param name="startMS">Used in case we need to re-try the query because the file is inaccessible.  In order to retry, we only retry until the timeout and then have to return the error, so we need this to calculate how long to try.  Typically, this would just be 0.</param>
        /// <returns>An object containing data that was specified by what was asked for in the request.</returns>
        public ReturnedXYData QueryData(TDMReaderQueryDataRequestBody queryDataRequest, double startMS)
        {
            // Forwards with empty authentication and converts the internal result to the public
            // ReturnedXYData shape.
            var returnValue = this.QueryData(queryDataRequest, HttpAuthentication.Empty, startMS) as ReturnedXYDataInternal;
            return returnValue.ToReturnedXYData();
        }

        /// <summary>
        /// Returns the current time in milliseconds.  Warning -- None of the real units, meaning an arbitrary number of milliseconds returned from a call in one application than can't be applied in another application. 
        /// Making this static, and not using MessageBus because this is used from other .NET frameworks that don't support the version of .NET that has MessageBus.
        /// </summary>
        /// <returns>The current time in milliseconds.</returns>
        [SuppressMessage("Design", "CA1024:Use properties where appropriate", Justification = "Legacy API")]
        public static double GetMSnow()
        {
            // A TimeSpan built from DateTime.Now.Ticks gives milliseconds since 1 January 0001 on
            // the local clock, so only the difference between two readings carries meaning.
            return (new TimeSpan(DateTime.Now.Ticks)).TotalMilliseconds;
        }

        /// <summary>
        /// Wraps a single channel as the only Y channel of one XY grouping with no X channel. The
        /// LINQ over a one-element array just builds a one-item list.
        /// </summary>
        private static ChannelSpecifications MakeChannelSpecificationsFromOneChannelSpecifier(OneChannelSpecifier chData)
        {
            XYChannels xY = new XYChannels();
            xY.Ychannels = new List<OneChannelSpecifier>(from x in new OneChannelSpecifier[] { chData } select x);
            ChannelSpecifications returnValue = new ChannelSpecifications();
            returnValue.XYChannels = new List<XYChannels>(from x in new XYChannels[] { xY } select x);
            return returnValue;
        }
        #endregion

        #region GetGroups

        /// <summary>Resolves the groups within a single file, with the given fileId, which equals the path on disk</summary>
        /// <param name="fileId">The path on disk to load, or fileid to download, extract and load</param>
        /// <param name="skip">The first index of group name to return. This lets the caller ask for the 50th through the 150th group name</param>
        /// <param name="take">The amount of groups names to return, if more are available. E.g. if you pass -1, that means as many as available starting at "skip", or 1 to mean the first one after "skip".</param>
        /// <param name="returnCount">If true, will set TotalCount to be the number of groups. If its too expensive to count the number of group names then you can set this to false</param>
        /// <param name="authentication">so we can pass it along</param>
        public NamesList GetGroups(string fileId, int skip, int take, bool returnCount, HttpAuthentication authentication)
        {
            this.TraceLogger.Log(_tracePoint, "getgroups");
            this.TraceLogger.Log(_tracePoint, "fileid:" + fileId);

            // Packs skip, take and returnCount into one object that both group and channel listing
            // use for paging.
            SkipTakeReturnCountInternal skipTakeReturn = new SkipTakeReturnCountInternal(skip, take, returnCount);

            return GetGroupsInternal(fileId, skipTakeReturn, authentication);
        }

        /// <summary>
        /// The file is opened inside ManageRefCountedFiles, and that scope's refCountedItems list
        /// is passed to ResolveFile. The names are therefore copied out inside the lambda, while
        /// the file is still open.
        /// </summary>
        internal NamesList GetGroupsInternal(string fileId, SkipTakeReturnCountInternal skipTakeReturn, HttpAuthentication authentication)
        {
            NamesListConditionalCount groups = new NamesListConditionalCount();

            RefCountedUtilities.ManageRefCountedFiles((List<IUnknown> refCountedItems) =>
            {
                this.TraceLogger.Log(_tracePoint, "GetAndOpenTdmsFile refcounteditems:" + (refCountedItems == null).ToString() + ", " + fileId);
                bool openUniqueItem = true;

                OpenedTdmsFile openedFile = this.ResolveFile(refCountedItems, fileId, string.Empty, authentication, openUniqueItem);
                this.TraceLogger.Log(_tracePoint, "GetAndOpenTdmsFile:" + fileId);
                ITdmChannelGroupCollection groupNames = openedFile.File.GetChannelGroups();

                // Counting is optional; when ReturnCount is false, TotalCount is never set.
                if (skipTakeReturn.ReturnCount)
                {
                    groups.SetTotalCount(groupNames.Count);
                }

                long index = skipTakeReturn.GetMaxIndexToTake(groupNames.Count);
                // The list is presized to the number of names taken, none when skip is past the
                // end index that GetMaxIndexToTake bounds by the group count.
                groups.Names = new List<string>((int)Math.Max(0, index - skipTakeReturn.Skip));
                // Copies names from Skip up to the exclusive index; for instance, with Skip 50 and
                // an index of 150, groups 50 through 149 are returned in file order.
                for (int i = skipTakeReturn.Skip; i < index; ++i)
                {
                    groups.Names.Add(groupNames[i].Name);
                }
            });

            this.TraceLogger.Log(_tracePoint, "done GetAndOpenTdmsFile");

            return groups;
        }

        /// <summary>
        /// Looks up the file's ingestion metadata and returns its Name property, the same key
        /// UploadFile sets. Null metadata raises FileNotFound with the id.
        /// </summary>
        internal string GetFileNameFromFileId(string fileId, HttpAuthentication authentication)
        {
            FileIngestionMetadata fileIngestionMetadata = this.GetMetadataFromFileId(fileId, authentication);
            if (fileIngestionMetadata == null)
            {
                throw new SkylineException(new Error(TDMReaderErrorCodes.FileNotFound, new[] { fileId }));
            }

            return fileIngestionMetadata.Properties[NamePropertyName];
        }
        #endregion

        #region GetChannels
        /// <summary>Resolves the channels within a group of a single file, with the given fileId, which equals the path on disk</summary>
        public NamesList GetChannels(string fileId, string groupName, int skip, int take, bool returnCount, HttpAuthentication authentication)
        {
            // Only the file and group are set, since this specifier is used only to resolve a
            // group, not a channel.
            OneChannelSpecifier oneChannelSpecifier = new OneChannelSpecifier()
            {
                FileId = fileId,
                GroupName = groupName,
            };
            return this.GetChannelsInternal(new SkipTakeReturnCountInternal(skip, take, returnCount), oneChannelSpecifier, authentication);
        }

        /// <summary>
        /// Same paging as group listing, but on the channels of one resolved group. The list is
        /// presized to the full channel count, not the number taken.
        /// </summary>
        internal NamesList GetChannelsInternal(SkipTakeReturnCountInternal skipTakeReturn, OneChannelSpecifier oneChannelSpecifier, HttpAuthentication authentication)
        {
            NamesListConditionalCount names = new NamesListConditionalCount();

            RefCountedUtilities.ManageRefCountedFiles((List<IUnknown> refCountedItems) =>
            {
                ITdmChannelCollection channels = this.ResolveGroup(refCountedItems, oneChannelSpecifier, authentication).GetChannels();
                names.Names = new List<string>(channels.Count);

                if (skipTakeReturn.ReturnCount)
                {
                    names.SetTotalCount(channels.Count);
                }

                long index = skipTakeReturn.GetMaxIndexToTake(channels.Count);
                for (int i = skipTakeReturn.Skip; i < index; ++i)
                {
                    names.Names.Add(channels[i].Name);
                }
            });

            return names;
        }
        #endregion

        #region Authentication

        /// <summary>
        /// Check if allowed to read metadata.
        /// </summary>
        /// <param name="authResult">The auth result.</param>
        /// <returns>true if allowed to read metadata.</returns>
        public static bool IsAllowedReadMetadata(AuthResult authResult)
        {
            // A null auth result counts as allowed. Otherwise the policies must grant the
            // "tdms:ReadMetadata" action.
            if (authResult == null)
            {
                return true;
            }
            else
            {
                return PolicyEvaluator.HasAction("tdms:ReadMetadata", authResult.Policies);
            }
        }

        /// <summary>
        /// Check if allowed to query data.
        /// </summary>
        /// <param name="authResult">The auth result.</param>
        /// <returns>true if allowed to query data.</returns>
        public static bool IsAllowedQueryData(AuthResult authResult)
        {
            // A null auth result counts as allowed. Otherwise the policies must grant the
            // "tdms:QueryData" action.
            if (authResult == null)
            {
                return true;
            }
            else
            {
                return PolicyEvaluator.HasAction("tdms:QueryData", authResult.Policies);
            }
        }

        /// <summary>
        /// Guard form of the check: throws UnauthorizedAccessException instead of returning false.
        /// </summary>
        private static void AllowedReadMetadata(AuthResult authResult)
        {
            if (!IsAllowedReadMetadata(authResult))
            {
                throw new UnauthorizedAccessException("Unauthorized.");
            }
        }

        /// <summary>
        /// Guard form of the query-data check; throws when the action is not granted.
        /// </summary>
        private static void AllowedQueryData(AuthResult authResult)
        {
            if (!IsAllowedQueryData(authResult))
            {
                throw new UnauthorizedAccessException("Unauthorized.");
            }
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Standard dispose pattern. Dispose(bool) only records the disposed flag, so repeated
        /// calls return early and nothing else is released here.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }            

            this._disposed = true;
        }
        #endregion

        #region Transpose
        /// <summary>
        /// Holds transposed data rows, their per-row channel descriptions and the UTC offset in
        /// hours used for time values.
        /// </summary>
        private class TransposedResults
        {
            public List<object> Data { get; set; }

            public List<List<OneChannelDataInternal>> DataDescriptions { get; set; }

            public double TimeUtcOffsetHours { get; set; }
        }
        #endregion Transpose

        #region AsyncStatusResult

        /// <summary>
        /// Keeps a long HTTP request alive while work advances. Every 25 s a background thread
        /// checks whether OperationIsProgressing was called since the last check. If so it resets
        /// the request timeout; otherwise the thread ends for good. With no request there is no
        /// thread, and progress calls only set a flag.
        /// </summary>
        internal class AsyncStatusResult : IDisposable
        {
            public IHttpRequest Request { get; private set; }

            private Thread _thread = null;

            private int _timeoutMs = 25000;

            private bool _progress = false;

            private Action<string> _log = null;

            private ManualResetEventSlim _abortEvent = new ManualResetEventSlim(false);

            private bool _disposed = false;

            public AsyncStatusResult(HttpAuthentication authentication, Action<string> log)
            {
                this.Request = authentication?.Request;
                this._log = log;
                if (this.Request == null)
                {
                    log?.Invoke("no request, so no status");
                    return;
                }

                this._thread = new Thread(this.Background);
                this._thread.Start();
            }

            private void Background()
            {
                while (true)
                {
                    // Wait returns true only when Dispose sets the event, which ends the loop at
                    // once. For example, progress reported at 10 s resets the timeout at 25 s. If
                    // nothing is reported by 50 s, the thread stops, and later progress calls
                    // change nothing.
                    if (this._abortEvent.Wait(this._timeoutMs))
                    {
                        break;
                    }

                    if (this._progress)
                    {
                        this._log?.Invoke("Making progress, so ResetRequestTimeout");
                        // The flag is cleared after each reset, so every 25 s window needs its own
                        // progress report.
                        this._progress = false;
                        this.Request.ResetRequestTimeout();
                    }
                    else
                    {
                        this._log?.Invoke("No progress, so no ResetRequestTimeout");
                        break;
                    }
                }
            }

            public void OperationIsProgressing()
            {
                this._progress = true;
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                if (this._disposed)
                {
                    return;
                }

                if (disposing)
                {
                    // Setting the event wakes the Wait immediately, so Join does not block for up
                    // to 25 s. The join happens before the event is disposed, so the thread never
                    // waits on a disposed event.
                    if (this._thread != null)
                    {
                        this._abortEvent?.Set();
                        this._thread.Join();
                        this._thread = null;
                    }

                    this._abortEvent?.Dispose();
                }

                this._disposed = true;
            }
        }
        #endregion AsyncStatusResult

        private class SimulatedTdmsChannel : ITdmChannel
        {
            public SimulatedTdmsChannel(TdmsDataType type, long count)
            {
                this.DataCount = count;
                this.TdmsDataType = type;
            }

            private SimulatedTdmsChannel() { }

            public TdmsDataType TdmsDataType { get; set; }

            public long DataCount { get; set; }

            public string Description { get { return string.Empty; } }

            public TData[] GetData<TData>(int index, int count)
            {
                throw new NotSupportedException();
            }

            public Array GetData(int index, int count)
            {
                throw new NotSupportedException();
            }

            public TData[] GetData<TData>()
            {
                throw new NotSupportedException();
            }

            public Array GetData()
            {
                throw new NotSupportedException();
            }

            public ITdmPropertyCollection GetProperties()
            {
                throw new NotSupportedException();
            }

            public ITdmProperty GetProperty(string name)
            {
                throw new NotSupportedException();
            }

            public string Name { get { return string.Empty; } }

            public ITdmObjectWithProperties Parent { get { return null; } }
        }

        internal partial class CacheDataGroup
        {

            /// <summary>
            /// Prefix added to a single-channel decimating hash before it is base32-encoded.
            /// Changing it changes every derived cache key, so earlier cached files would no longer
            /// be found.
            /// </summary>
            private const string HashSingleChannelVersionKey = "SingleFile_B_";
            private const string HashVersionKey = "B";

            private const int DefaultValueForYPixelsForDecimation = 4000;

            private readonly ITraceLogger _traceLogger = null;
            private readonly IFileFetcher _fileFetcher = null;
            private readonly TdmsProcessing _service;
            private readonly TracePoint _tracePoint = null;

            /// <summary>
            /// traceLogger must not be null, since the trace point is made from it here.
            /// </summary>
            public CacheDataGroup(
                ITraceLogger traceLogger,
                IFileFetcher fileFetcher,
                TdmsProcessing service)
            {
                this._traceLogger = traceLogger;
                this._fileFetcher = fileFetcher;
                this._service = service;
                this._tracePoint = traceLogger.MakeTracePoint("CacheDataGroup");
            }

            private ITraceLogger TraceLogger { get { return this._traceLogger; } }

            /// <summary>
            /// Resolves the channel directly, returning null if that fails. Local caching is used
            /// when the testing flag is on, or when data finder caching is enabled and the file id
            /// is a data finder server URI. On a cache hit, cachingData carries the cached channel,
            /// its original type and its length. On a miss it carries the path and hash where a
            /// cache file can be written. Either way the directly resolved channel is returned.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We catch and then return an appropriate response.")]
            private ITdmChannel ResolveChannelUsingLocalCaching(List<IUnknown> refCountedFiles,
                HttpAuthentication authentication,
                OneChannelSpecifier channel,
                out TdmsProcessing.CachingChannelData cachingData)
            {
                cachingData = null;
                bool cacheAllChannelsLocally = this._service.CacheAllChannelsLocallyForTesting;

                DecomposeFileIdUri decomposeFileIdUri = new DecomposeFileIdUri(channel.FileId);
                if (this._service._cacheDataFinder && decomposeFileIdUri.Service == DecomposeFileIdUri.ServiceType.DataFinderServerUri)
                {
                    cacheAllChannelsLocally = true;
                }

                ITdmChannel returnChannel = this._service.ResolveChannel(refCountedFiles, channel, authentication);
                if (returnChannel == null)
                {
                    return null;
                }

                if (cacheAllChannelsLocally)
                {
                    // The key is the single-channel prefix plus the channel's decimating hash,
                    // encoded as base32, and the lookup is scoped by the caller's API key.
                    string hash = CacheDataGroup.HashStringToBase32(CacheDataGroup.HashSingleChannelVersionKey + this.GetDecimatingHashForChannel(channel, refCountedFiles, authentication));
                    string tdmsCacheFile = this._fileFetcher.GetAlreadyDownloadedFile(FileFetcherFileId.Create(hash, authentication.ApiKey), ".tdms");
                    if (!string.IsNullOrEmpty(tdmsCacheFile))
                    {
                        // Any failure while opening or reading the cached file falls through with
                        // cachingData still null, and the directly resolved channel is returned as
                        // if caching were off.
                        try
                        {
                            // Re-targets the channel specifier at the cached TDMS file so the same
                            // group and channel are resolved from the local copy.
                            ChannelSpecifierInternal newChannel = new ChannelSpecifierInternal(channel, tdmsCacheFile);
                            ITdmChannel cachedChannel = this._service.ResolveChannel(refCountedFiles, newChannel, authentication);
                            var cachedChannelData = new TdmsProcessing.CachingChannelData();
                            cachedChannelData.FileLoadedFromLocalCache = true;
                            // The original data type is stored in the cache file as the numeric
                            // property CachedDataType; it is read as a double, then cast through
                            // int to the enum.
                            cachedChannelData.OriginalDataTypeIfLoaded = (TdmsDataType)(int)cachedChannel.GetProperty("CachedDataType").GetValue<double>();
                            cachedChannelData.ChannelLengthIfLoaded = cachedChannel.DataCount;
                            cachedChannelData.CachedBulkData = cachedChannel;

                            this.TraceLogger.Log(this._tracePoint, "Used local data finder cached file: " + tdmsCacheFile);

                            cachingData = cachedChannelData;

                            return returnChannel;
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        // Cache miss: record where the cache file would go and under which hash,
                        // so later code can write the data there.
                        cachingData = new TdmsProcessing.CachingChannelData();
                        cachingData.CachePath = this._fileFetcher.GetDownloadedLocalFileWithDesiredExtension(hash, ".tdms");
                        cachingData.Hash = hash;
                    }
                }

                return returnChannel;
            }

            /// <summary>
            /// A missing window means waveform properties are off.
            /// </summary>
            private static bool UseWaveformProperties(DataWindow window)
            {
                return window?.UseWaveformProperties ?? false;
            }

            /// <summary>
            /// First tries the split path, which fills per-channel results, when there is no X
            /// channel and more than one Y channel. The window must have no filter, function, sort,
            /// waveform use, group-by, positive stride, non-zero start or max count other than -1.
            /// A null DataWindow passes every test through the defaults 0, 0 and -1. Any exception
            /// from the split path is only logged, and the code continues with the whole-grouping
            /// path below.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "I want protection against exceptions. We fall through and handle things correctly.")]
            public void CacheFillInDataForOneGrouping(XYChannels groupingItem, ReturnedXYDataInternal finalResult, DataWindow window, List<IUnknown> refCountedFiles, int grouping, bool useX, TDMReaderQueryUniqueValuesRequestBody uniqueRequest, HttpAuthentication authentication, TdmsProcessing.AsyncStatusResult status, List<XYDataInternal> extraDataReturned, CancellationToken cancellationToken)
            {
                try
                {
                    if (groupingItem.Xchannel == null && groupingItem.Ychannels.Count > 1)
                    {
                        if (string.IsNullOrEmpty(groupingItem.DataWindow?.Filter))
                        {
                            if (string.IsNullOrEmpty(groupingItem.DataWindow?.Function))
                            {
                                if (string.IsNullOrEmpty(groupingItem.DataWindow?.Sort))
                                {
                                    if (!CacheDataGroup.UseWaveformProperties(window))
                                    {
                                        if (string.IsNullOrEmpty(groupingItem.DataWindow?.GroupBy))
                                        {
                                            if ((groupingItem.DataWindow?.GroupStride ?? 0) <= 0)
                                            {
                                                if ((groupingItem.DataWindow?.GroupItemIndexStart ?? 0) == 0)
                                                {
                                                    if ((groupingItem.DataWindow?.GroupItemMaxCount ?? -1) == -1)
                                                    {
                                                        this.SplitChannelsCacheFillInDataForOneGrouping(groupingItem, finalResult, window, refCountedFiles, grouping, uniqueRequest, authentication, status, extraDataReturned, cancellationToken);
                                                        return;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    this.TraceLogger.Log(this._tracePoint, "exception splitting channels: " + e.ToString());
                }

                bool resolveUniqueValues = (uniqueRequest != null);
                // An empty hash turns off both the cache fetch and the later store, so the data is
                // always computed directly.
                string hashValue = this.GetDecimatingHash(groupingItem, window, !resolveUniqueValues, refCountedFiles, authentication);
                bool tryStuffing = false;
                if (!string.IsNullOrEmpty(hashValue))
                {
                    tryStuffing = true;
                    // A successful fetch fills finalResult from the cache and skips computation,
                    // unique values and storing.
                    if (this.FetchData(hashValue, groupingItem, finalResult, window, refCountedFiles, grouping, useX, authentication))
                    {
                        return;
                    }
                }

                this.FillInDataForOneGrouping(groupingItem, finalResult, window, refCountedFiles, grouping, authentication, status, extraDataReturned, cancellationToken);

                if (resolveUniqueValues)
                {
                    // Relies on FillInDataForOneGrouping having placed this grouping's result at
                    // index grouping. Unique values are computed for X first and then each Y,
                    // skipping null entries such as a missing X channel.
                    var dataset = finalResult.Data[grouping];
                    var allChannels = new List<OneChannelDataInternal>(from x in new OneChannelDataInternal[] { dataset.X }.Concat(dataset.Y) select x);
                    foreach (var x in allChannels)
                    {
                        if (x != null)
                        {
                            this.CalculateUniqueValues(x, uniqueRequest.MaxNumberOfUniqueValues);
                        }
                    }
                }

                // try to stuff it for next time
                if (tryStuffing)
                {
                    // Storing is best effort: a failure is logged with the hash, and the computed
                    // result already in finalResult is kept.
                    try
                    {
                        this.StuffOrFetch(/* stuffingMode: */ true, hashValue, finalResult, grouping, refCountedFiles, useX, authentication);
                    }
                    catch (Exception e)
                    {
                        this.TraceLogger.Log(this._tracePoint, "exception stuffing: " + hashValue + ", e: " + e.ToString());
                    }
                }
            }
        }
    }
}
