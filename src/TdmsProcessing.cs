/*
 * Answers TDMS file queries that arrive as AMQP messages or as direct calls, and reads service
 * settings from configuration. File, group and channel information is built by resolving a file id
 * to a name, opening the file through the ref-counted cache, and copying file and group properties
 * plus channel details into FileInformation objects. The AMQP handlers each unwrap a request, run
 * their work through HandleAmqpCall, and publish exactly one response, which is either the result
 * or an error response. HandleExceptionsFromExecution is where thrown exceptions become an Error
 * and a status code, for both the AMQP and the HTTP paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using NationalInstruments.Skyline.FileFetcherUtilities;
using NationalInstruments.Skyline.FileIngestion.FileIngestionMessages;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Auth;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using NationalInstruments.Skyline.SkylineMessageLibrary.ConfigurationMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.HttpMessages;
using NationalInstruments.Skyline.SkylineUtilities;
using NationalInstruments.Skyline.TDMReader.TDMReaderMessages;
using NationalInstruments.Skyline.TDMReader.TdmInterface;

namespace NationalInstruments.Skyline.TDMReader
{
    /// <summary>
    ///     This class implements file IO and caching for the DIAdem Skyline Servicer.
    /// </summary>
    public partial class TdmsProcessing : IDisposable
    {
        /// <summary>
        /// Stored for use by other members of this partial class; none of the methods here read it.
        /// </summary>
        private IFileFetcher _fileFetcher;
        private ITraceLogger _traceLogger;
        private TracePoint _tracePoint;
        private ManagedServiceBase _service;
        /// <summary>
        /// Set by TrySetConfiguration and only ever switched on, never back off.
        /// </summary>
        private bool _useUsi;
        private bool _cacheDataFinder;
        /// <summary>
        /// Bounds the synchronous publish to the file ingestion service in GetMetadataFromFileId;
        /// it starts at DefaultTimeout, which is 60 seconds.
        /// </summary>
        public int TimeoutMS { get; set; } = DefaultTimeout;
        public const string UnusedFileName = "";
        private const string NamePropertyName = "Name";
        public const int DefaultTimeout = 60000; //miliseconds

        /// <summary>
        /// All exception logging goes through this property.
        /// </summary>
        private ITraceLogger TraceLogger
        {
            get { return _traceLogger; }
        }

        public TdmsProcessing(IFileFetcher fileFetcher, ITraceLogger traceLogger, ManagedServiceBase service)
        {
            _fileFetcher = fileFetcher;
            _traceLogger = traceLogger;
            // The trace point is made here, so a null traceLogger fails at construction and never
            // later.
            _tracePoint = _traceLogger.MakeTracePoint("TdmsProcessing");
            _service = service;
        }

        /// <summary>
        ///     For testing, constructs the channel cache from the start rather than using the usual lazy evaluation behavior
        /// </summary>
        internal bool CacheAllChannelsLocallyForTesting { get; set; }

        /// <summary>
        ///     For testing, FillChannelCacheWindow will return all points even if they are outside the requested windows
        /// </summary>
        internal bool DisableReturningPointsOutsideWindow { get; set; }

        /// <summary>
        /// Returns one FileInformation per channel specifier, in request order; each specifier is
        /// passed as the channel filter, so only its group is included.
        /// </summary>
        internal List<FileInformation> QueryChannels(TDMReaderQueryChannelsRequestBody channels, HttpAuthentication authentication)
        {
            // The list is pre-sized to the specifier count because every specifier adds exactly
            // one entry, even when two specifiers name the same file.
            List<FileInformation> returnedFiles = new List<FileInformation>(channels.ChannelSpecifications.Count);

            foreach (OneChannelSpecifier channel in channels.ChannelSpecifications)
            {
                FileInformation file = GetFileInformationForFile(channel.FileId, authentication, channels.CalculateChannelLength, channel);

                returnedFiles.Add(file);
            }

            return returnedFiles;
        }

        /// <summary>
        /// Like QueryChannels but unfiltered: every group and channel of each file is returned, one
        /// entry per id, duplicates included.
        /// </summary>
        public List<FileInformation> QueryFiles(TDMReaderQueryFilesRequestBody files, HttpAuthentication authentication)
        {
            List<FileInformation> returnedFiles = new List<FileInformation>(files.FileIds.Count);

            foreach (string fileId in files.FileIds)
            {
                FileInformation file = GetFileInformationForFile(fileId, authentication, files.CalculateChannelLength);

                returnedFiles.Add(file);
            }

            return returnedFiles;
        }

        private MessageService MessageService
        {
            get { return _service.MessageService; }
        }

        /// <summary>
        /// Builds an Error from the code and uses that code's HTTP status, falling back to 500
        /// Internal Server Error when the code carries none.
        /// </summary>
        private static HttpResponse FillHttpResponse(
            HttpRequest request,
            Func<HttpRequest, Error, System.Net.HttpStatusCode, HttpResponse> createHttpResponse,
            ErrorCode errorCode)
        {
            Error error = new Error(errorCode);
            return createHttpResponse.Invoke(
                    request,
                    error,
                    error.Code.HttpStatusCode ?? System.Net.HttpStatusCode.InternalServerError);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We catch and then return an appropriate response.")]
        internal HttpResponse HandleExceptionsFromExecution(
            HttpRequest request,
            Func<HttpRequest, Error, System.Net.HttpStatusCode, HttpResponse> createHttpResponse,
            Func<HttpResponse> functionBody)
        {
            try
            {
                return functionBody();
            }
            catch (AggregateException agex)
            {
                // Dereference dig down to get correct exception
                AggregateException flattenedAg = agex.Flatten();
                // Tasks can wrap the real failure, so the flattened inner exceptions are searched
                // for a SkylineException first, then the first inner exception, and the aggregate
                // itself is used only when it has none.
                Exception firstException = flattenedAg.InnerExceptions.FirstOrDefault(x => x is SkylineException);

                if (firstException == null)
                {
                    firstException = flattenedAg.InnerExceptions.FirstOrDefault();
                    if (firstException == null)
                    {
                        firstException = agex;
                    }
                }

                if (firstException is SkylineException)
                {
                    SkylineException skylineException = (SkylineException)firstException;

                    if (_tracePoint.IsEnabled)
                    {
                        TraceLogger.Log(_tracePoint, "HandleHTTPRouteInBackground (SkylineException) exception: " + skylineException.Message + ", " + skylineException.Error?.Code + ", " + skylineException.Error?.Info + ", " + skylineException.ToString());
                    }

                    // Same mapping as the direct SkylineException catch below, so wrapped and
                    // unwrapped errors reach the caller identically.
                    return createHttpResponse.Invoke(request, skylineException.Error, skylineException.Error.Code.HttpStatusCode ?? System.Net.HttpStatusCode.BadRequest);
                }
                else
                {
                    if (_tracePoint.IsEnabled)
                    {
                        TraceLogger.Error("HandleHTTPRouteInBackground exception (AggregateException): " + firstException.GetType().ToString() + ", " + firstException.ToString());
                    }

                    return FillHttpResponse(
                        request,
                        createHttpResponse,
                        WebServicesErrorCodes.ErrorHandlingRequest);
                }
            }
            catch (SkylineException sex)
            {
                if (_tracePoint.IsEnabled)
                {
                    TraceLogger.Log(_tracePoint, "HandleHTTPRouteInBackground exception (SkylineException): " + sex.Message + ", " + sex.Error?.Code + ", " + sex.Error?.Info + ", " + sex.ToString());
                }

                return createHttpResponse.Invoke(request, sex.Error, sex.Error.Code.HttpStatusCode ?? System.Net.HttpStatusCode.BadRequest);
            }
            catch (UnauthorizedAccessException)
            {
                return FillHttpResponse(
                    request,
                    createHttpResponse,
                    WebServicesErrorCodes.Unauthorized);
            }
            catch (Exception anyEx)
            {
                TraceLogger.Error("HandleHTTPRouteInBackground exception (Exception): " + anyEx.GetType().ToString() + ", " + anyEx.ToString());

                return FillHttpResponse(
                    request,
                    createHttpResponse,
                    WebServicesErrorCodes.ErrorHandlingRequest);
            }
        }

        /// <summary>
        /// Reads the "TDMReader" section and switches on each feature whose setting resolves to
        /// true. A setting that is false never clears a flag that is already on. The
        /// configurationName argument is ignored, and the method always returns null.
        /// </summary>
        public Error TrySetConfiguration(List<SectionKeyValues> sections, String configurationName)
        {
            var fileReaderConfig = ConfigurationManagerService.GetSection(
                sections, "TDMReader");

            CheckIfConfigSettingTrueDefaultTrue(fileReaderConfig, "UseUSIAPI", () => _useUsi = true);
            // This is the only setting here whose default is off, so file URIs stay rejected
            // unless the key is present and true. The flag is set on DecomposeFileIdUri itself and
            // not on this instance.
            CheckIfConfigSettingTrueDefaultFalse(fileReaderConfig, "AllowFileURIs", () => DecomposeFileIdUri.AllowFileUris = true);
            CheckIfConfigSettingTrueDefaultTrue(fileReaderConfig, "AllowDataFinderServerUris", () => DecomposeFileIdUri.AllowDataFinderServerUris = true);
            CheckIfConfigSettingTrueDefaultTrue(fileReaderConfig, "TDMReaderCacheFromDataFinder", () => _cacheDataFinder = true);
            return null;
        }

        private static void CheckIfConfigSettingTrueDefaultTrue(Dictionary<string, string> section, string config, Action act)
        {
            CheckIfConfigSettingTrue(section, config, true, act);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Globalization", "CA1305:Specify IFormatProvider", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
        private static void CheckIfConfigSettingTrue(Dictionary<string, string> section, string config, bool defaultValue, Action act)
        {
            if (String.Equals(ConfigurationManagerService.GetValue(section, config, defaultValue.ToString()), true.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                act.Invoke();
            }
        }

        private static void CheckIfConfigSettingTrueDefaultFalse(Dictionary<string, string> section, string config, Action act)
        {
            CheckIfConfigSettingTrue(section, config, false, act);
        }

        private int _createCalculatedResultFileNameIndex = 2; // Placeholder Name
        private int _createCalculatedResultGroupNameIndex = 1; // Placeholder Group Name
        private int _createCalculatedResultChannelNameIndex; // AutoSeries - length
        private bool _disposed;

        /// <summary>
        /// Maps a file id to its metadata, according to the service named by the decomposed id.
        /// Ingestion-service ids are looked up by exact id match. Filesystem ids get only a Name
        /// taken from the path, and DataFinder ids get an empty Name.
        /// </summary>
        private FileIngestionMetadata GetMetadataFromFileId(string fileId, HttpAuthentication authentication)
        {
            var parsed = new DecomposeFileIdUri(fileId);
            if (parsed.Service == DecomposeFileIdUri.ServiceType.FileIngestionService)
            {
                var request = new FileQueryAvailableFilesRequest(
                    new StringQueryEntry
                    {
                        Operation = QueryOperator.Equals,
                        Value = parsed.Id,
                    },
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    0,
                    0);
                request.Header.ApiKey = authentication.ApiKey;

                // A null reply, for example one that never arrived within TimeoutMS, becomes
                // FileServiceFailed; a reply that carries an error is rethrown with that error.
                GenericMessage generic = MessageService.PublishSynchronousMessage(request, TimeoutMS);
                if (generic == null)
                {
                    throw new SkylineException(new Error(TDMReaderErrorCodes.FileServiceFailed));
                }

                if (generic.HasError)
                {
                    throw new SkylineException(generic.Error);
                }

                var reply = generic.ToFileQueryAvailableFilesResponse();
                // Null when no file matches the id, so callers must handle a missing entry.
                return reply.AvailableFiles.FirstOrDefault();
            }
            else if (parsed.Service == DecomposeFileIdUri.ServiceType.FileSystemUri)
            {
                var metaData = new FileIngestionMetadata();
                // Only the last path segment is kept, for example "C:\data\run1.tdms" becomes
                // "run1.tdms".
                metaData.AddProperty(NamePropertyName, Path.GetFileName(parsed.Id));
                return metaData;
            }
            else if (parsed.Service == DecomposeFileIdUri.ServiceType.DataFinderServerUri)
            {
                var metaData = new FileIngestionMetadata();
                metaData.AddProperty(NamePropertyName, String.Empty);
                return metaData;
            }
            else
            {
                // Any other service kind is rejected, and the raw fileId is included in the error.
                throw new SkylineException(
                          new Error(
                              TDMReaderErrorCodes.UnknownIdService,
                              fileId));
            }
        }

        /// <summary>
        /// Percent-escapes are decoded first, for example "%20" becomes a space, so the id matches
        /// what the resolver expects; channel length calculation is left off.
        /// </summary>
        public FileInformation GetFileInformation(string fileId, HttpAuthentication authentication)
        {
            fileId = Uri.UnescapeDataString(fileId);
            return GetFileInformationForFile(fileId, authentication, null);
        }

        private FileInformation GetFileInformationForFile(string fileId, HttpAuthentication authentication, bool? calculateChannelLength)
        {
            return GetFileInformationForFile(fileId, authentication, calculateChannelLength, null);
        }

        /// <summary>
        /// Looks up the display name before opening the file, because ResolveFile needs both the id
        /// and the name.
        /// </summary>
        private FileInformation GetFileInformationForFile(string fileId, HttpAuthentication authentication, bool? calculateChannelLength, OneChannelSpecifier channelFilter)
        {
            // Grab the filename
            var fileName = GetFileNameFromFileId(fileId, authentication);
            return GetFileInformationForFile(fileId, fileName, authentication, calculateChannelLength, channelFilter);
        }

        internal FileInformation GetFileInformationForFile(string fileId, string fileName, HttpAuthentication authentication)
        {
            return GetFileInformationForFile(fileId, fileName, authentication, null, null);
        }

        /// <summary>
        /// Builds the FileInformation inside ManageRefCountedFiles, so the opened file is used only
        /// while the ref-counted list is held. With a filter that names a group, only that group,
        /// matched ordinally and case-sensitively, is returned. A filter with a null group name
        /// returns file properties only. An empty group name returns every group.
        /// </summary>
        internal FileInformation GetFileInformationForFile(string fileId, string fileName, HttpAuthentication authentication, bool? calculateChannelLength, OneChannelSpecifier channelFilter)
        {
            var fileInfo = new FileInformation()
            {
                FileId = fileId,
                Groups = new List<GroupInformation>()
            };

            RefCountedUtilities.ManageRefCountedFiles(refCountedFilesList =>
            {
                // Retrieves the file and caches the file if it isn't already cached.
                var openUniqueItem = true;

                OpenedTdmsFile opened = ResolveFile(refCountedFilesList, fileId, fileName, authentication, openUniqueItem);
                // A null request value means no channel length calculation.
                opened.File.CalculateChannelLength = calculateChannelLength ?? false;

                fileInfo.Properties = ReadProperties(opened.File.GetProperties(), 0, -1);
                // BaseUtcOffset is the zone's standard offset and ignores daylight saving, so a
                // zone at +1 hours reports 1.0 even in summer.
                fileInfo.TimeUtcOffsetHours = TimeZoneInfo.Local.BaseUtcOffset.TotalHours;

                // A filter that names no group asks for file-level data only, so the loop over
                // groups is skipped and Groups stays empty.
                if (channelFilter != null && channelFilter?.GroupName == null)
                {
                    return;
                }

                ITdmChannelGroupCollection groups = opened.File.GetChannelGroups();
                for (var gi = 0; gi < groups.Count; ++gi)
                {
                    ITdmChannelGroup group = groups[gi];
                    if (!String.IsNullOrEmpty(channelFilter?.GroupName))
                    {
                        if (!String.Equals(
                            channelFilter?.GroupName,
                            group.Name,
                            StringComparison.Ordinal))
                        {
                            continue;
                        }
                    }

                    var groupInformation = new GroupInformation();
                    // The group is added before its fields are filled; because the object is
                    // shared by reference, the entry in the list still ends up complete.
                    fileInfo.Groups.Add(groupInformation);

                    if (channelFilter == null || channelFilter.GroupName != null)
                    {
                        groupInformation.Channels = GetChannelInformation(group.GetChannels(), channelFilter);
                    }

                    // Name and properties are filled for every group that is included, even when
                    // no channel list is built for it.
                    groupInformation.Name = group.Name;

                    groupInformation.Properties = ReadProperties(group.GetProperties(), 0, -1);
                }
            });
            return fileInfo;
        }

        #region AMQP Request Handling

        /// <summary>
        /// Publishes synchronously on the calling thread, unlike the query-data handlers, which
        /// queue their work.
        /// </summary>
        internal void HandleAmqpGetChannels(GenericMessage generic)
        {
            HandleAmqpGetChannels(generic, generic.ToTDMReaderGetChannelsRequest(), _service.MessageService.PublishResponse, generic.AuthResult);
        }

        internal void HandleAmqpGetChannels(IRoutingSource generic, TDMReaderGetChannelsRequest request, Action<ResponseMessage> publishResponse, AuthResult authResult)
        {
            HandleAmqpCall(
                false,
                publishResponse,
                body: () =>
                {
                    // The permission check runs inside the body, so a failure is published as an
                    // error response rather than being thrown to the message bus.
                    AllowedReadMetadata(authResult);
                    var oneChannelSpec = new OneChannelSpecifier()
                    {
                        FileId = request.FileId,
                        GroupName = request.GroupName,
                    };
                    // The request's Limits are wrapped for skip and take handling, and the user
                    // and API key from the header become the authentication used to open the file.
                    var names = GetChannelsInternal(
                        new SkipTakeReturnCountInternal(request.Limits),
                        oneChannelSpec,
                        HttpAuthentication.Create(
                            request.Header.User(),
                            request.Header.ApiKey));
                    return new TDMReaderGetChannelsResponse(generic, names);
                },
                (error) =>
                {
                    return new TDMReaderGetChannelsResponse(generic, error);
                });
        }

        /// <summary>
        /// Runs body and publishes exactly one message, which is the body's result or
        /// createErrorResponse's result if anything throws. No request is passed, and both
        /// callbacks return null, because the only output needed is the captured response. With
        /// inBackground the work goes to the worker queue, and exceptions are still caught inside
        /// the queued work.
        /// </summary>
        internal void HandleAmqpCall(
            bool inBackground,
            Action<ResponseMessage> publishResponse,
            Func<ResponseMessage> body,
            Func<Error, ResponseMessage> createErrorResponse)
        {
            var work = new Action(() =>
            {
                ResponseMessage response = null;
                this.HandleExceptionsFromExecution(
                    null,
                    (request, error, statusCode) =>
                    {
                        // The error response is stored, and it replaces any partial result, so
                        // publishResponse below sends the error.
                        response = createErrorResponse(error);
                        return null;
                    },
                    () =>
                    {
                        response = body();
                        return null;
                    });
                publishResponse(response);
            });

            if (inBackground)
            {
                Worker.EnqueueWork(work);
            }
            else
            {
                work();
            }
        }

        /// <summary>
        /// Processes an AMQP "query unique values" request wrapped in the
        /// specified <paramref name="generic"/> message.
        /// </summary>
        /// <param name="generic">Request message that wraps the method input.</param>
        public void HandleAmqpQueryUniqueValues(GenericMessage generic)
        {
            HandleAmqpQueryUniqueValues(generic, generic.ToTDMReaderQueryUniqueValuesRequest(), _service.MessageService.PublishResponse, generic.AuthResult);
        }

        public void HandleAmqpQueryData(GenericMessage generic)
        {
            HandleAmqpQueryData(generic, generic.ToTDMReaderQueryDataRequest(), _service.MessageService.PublishResponse, generic.AuthResult);
        }

        internal void HandleAmqpQueryUniqueValues(IRoutingSource generic, TDMReaderQueryUniqueValuesRequest request, Action<ResponseMessage> publishResponse, AuthResult authResult)
        {
            // The time is taken when the message is received, before the work is queued, so queue
            // delay counts against the request.
            double msNow = GetMSnow();
            HandleAmqpCall(
                inBackground: true,
                publishResponse: publishResponse,
                body: () =>
                {
                    // Unique-value queries need query-data permission, not read-metadata
                    // permission like the file and channel handlers.
                    AllowedQueryData(authResult);
                    var body = new TDMReaderQueryUniqueValuesRequestBody()
                    {
                        ChannelSpecifications = request.ChannelSpecifications,
                        MaxNumberOfUniqueValues = request.MaxNumberOfUniqueValues,
                    };
                    TDMReaderQueryUniqueValuesResponseBody response = this.QueryUniqueValues(
                        body,
                        HttpAuthentication.Create(request.Header.User(), request.Header.ApiKey),
                        msNow);
                    // Only the values and offset are copied into the AMQP reply; the request body
                    // is rebuilt from just the channel specifications and maximum count.
                    return new TDMReaderQueryUniqueValuesResponse(generic, response.UniqueValues, response.TimeUtcOffsetHours);
                },
                createErrorResponse: (error) =>
                {
                    return new TDMReaderQueryUniqueValuesResponse(generic, error);
                });
        }

        internal void HandleAmqpQueryData(IRoutingSource generic, TDMReaderQueryDataRequest request, Action<ResponseMessage> publishResponse, AuthResult authResult)
        {
            // The time is captured before queuing, as in HandleAmqpQueryUniqueValues.
            double msNow = GetMSnow();
            HandleAmqpCall(
                inBackground: true,
                publishResponse: publishResponse,
                body: () =>
                {
                    AllowedQueryData(authResult);
                    var body = new TDMReaderQueryDataRequestBody()
                    {
                        ChannelSpecifications = request.ChannelSpecifications,
                    };
                    object response = this.QueryData(
                        body,
                        HttpAuthentication.Create(request.Header.User(), request.Header.ApiKey),
                        msNow);
                    // QueryData returns a ReturnedXYDataInternal, or TransposedResults when output
                    // object names were given; the latter goes in TransposedData.
                    return new TDMReaderQueryDataResponse(generic, (response as ReturnedXYDataInternal)?.ToReturnedXYData())
                    {
                        TransposedData = response as TransposedResults
                    };
                },
                createErrorResponse: (error) =>
                {
                    return new TDMReaderQueryDataResponse(generic, error);
                });
        }

        /// <summary>
        /// Processes an AMQP "query files" request wrapped
        /// in the specified <paramref name="generic"/> message.
        /// </summary>
        /// <param name="generic">Request message that wraps the method input.</param>
        internal void HandleAmqpQueryFiles(GenericMessage generic)
        {
            HandleAmqpQueryFiles(generic, generic.ToTDMReaderQueryFilesRequest(), _service.MessageService.PublishResponse, generic.AuthResult);
        }

        /// <summary>
        /// Runs synchronously and returns one FileInformation per requested id. The request carries
        /// no CalculateChannelLength, so channel lengths are not calculated.
        /// </summary>
        internal void HandleAmqpQueryFiles(IRoutingSource generic, TDMReaderQueryFilesRequest request, Action<ResponseMessage> publishResponse, AuthResult authResult)
        {
            HandleAmqpCall(
                false,
                publishResponse,
                body: () =>
                {
                    // Checked inside the body, so a denial becomes an error response for this
                    // request.
                    AllowedReadMetadata(authResult);
                    var body = new TDMReaderQueryFilesRequestBody()
                    {
                        FileIds = request.FileIds,
                    };
                    List<FileInformation> returnedFiles = this.QueryFiles(
                        body,
                        HttpAuthentication.Create(request.Header.User(), request.Header.ApiKey));
                    TDMReaderQueryFilesResponse queryFiles = new TDMReaderQueryFilesResponse(generic, returnedFiles);
                    // returned file are the original ones ie not extracted but "full" file_id used as input
                    return queryFiles;
                },
                createErrorResponse: (error) =>
                {
                    return new TDMReaderQueryFilesResponse(generic, error);
                });
        }

        #endregion
    }
}
