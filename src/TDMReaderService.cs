using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Threading;
using NationalInstruments.Skyline.FileFetcherUtilities;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Auth;
using NationalInstruments.Skyline.MessageBus.Errors;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using NationalInstruments.Skyline.SkylineMessageLibrary.ConfigurationMessages;
using NationalInstruments.Skyline.SkylineUtilities;
using NationalInstruments.Skyline.SkylineUtilities.Http;
using NationalInstruments.Skyline.SkylineUtilities.WebServices;
using NationalInstruments.Skyline.TDMReader.Http.V1;
using NationalInstruments.Skyline.TDMReader.TDMReaderMessages;
using NationalInstruments.Restricted;

namespace NationalInstruments.Skyline.TDMReader
{
    /// <summary>
    /// Skyline managed service for fetching data from a TDMS files, similar to txt and bin files.
    /// </summary>
    [Export(typeof(ManagedServiceBase))]
    [ExportMetadata("ServiceName", Name)]
    [ExportMetadata("Option", "-" + Name)]
    public class TDMReaderService : ManagedServiceBase, ITDMReaderWebService
    {
        /// <summary>
        /// The name of the service. This must be unique and not shared between other instances of this service, otherwise it will be replaced.
        /// </summary>
        public const string Name = "TDMReader";
        private readonly HttpHandler _httpHandler;

        [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1400:Access modifier should be declared", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
        private readonly SkylineMessageLibrary.HttpMessages.HttpResponse nullHttpResponse;

        private readonly TracePoint _traceVerbose;
        private const int NumInstanceConsumers = 1;
        private const int NumWorkConsumers = 1;
        private FileFetcher _fileFetcher;

        private TdmsProcessing _tdmsProcessing;

        static TDMReaderService()
        {
            // This runs once per AppDomain, before any instance is built, so the assembly is
            // registered before the service constructor uses it.
            LicenseProviderBase.RegisterNIAssembly(GetKey("Measurement Studio for National Instruments Assembly"));
        }

        /// <summary>
        /// Each character is XORed with the fixed mask 0xAD. Applying the same operation again
        /// restores the input, so the call site holds only the masked text.
        /// </summary>
        private static string GetKey(string keyIn)
        {
            char[] charArr = keyIn.ToCharArray();
            for (int i = 0; i != charArr.Length; i++)
            {
                charArr[i] = (char)(charArr[i] ^ 0xAD);
            }

            return new string(charArr);
        }

        /// <summary>
        /// Creates a new instance of the tdmreader service object.
        /// </summary>
        /// <param name="shutdownEvent">Manual reset event to monitor for service shut down.</param>
        [ImportingConstructor]
        public TDMReaderService(
            [Import] ManualResetEvent shutdownEvent) : base(GetServiceBuilder(), shutdownEvent)
        {
            nullHttpResponse = HttpUtility.CreateHttpResponse(new SkylineMessageLibrary.HttpMessages.HttpRequest(new GenericMessage(new MessageHeader(), (byte[])null)));
            _traceVerbose = TraceLogger.MakeTracePoint("VerboseDebugging");
            TraceLogger.Log(_traceVerbose, "TDMReaderService1");
            // These locals take ownership of the two disposables until construction succeeds. They
            // are cleared after Initialize, so the finally block disposes the objects only when a
            // step before that throws.
            FileFetcher fileFetcher = null;
            TdmsProcessing tdmsProcessing = null;
            try
            {
                _fileFetcher = new FileFetcher(
                    this,
                    TraceLogger,
                    TdmsProcessing.DefaultTimeout);
                fileFetcher = _fileFetcher;

                tdmsProcessing = new TdmsProcessing(_fileFetcher, TraceLogger, this);
                _tdmsProcessing = tdmsProcessing;

                _httpHandler = new HttpHandler(MessageService, WorkSubscriber, InstanceSubscriber,
                    new Dictionary<Type, object>
                    {
                        {typeof(ITDMReaderWebService), this}
                    });

                RegisterWorkSubscriberCallback(typeof(TDMReaderQueryDataRequest), _tdmsProcessing.HandleAmqpQueryData);
                RegisterWorkSubscriberCallback(typeof(TDMReaderQueryUniqueValuesRequest), _tdmsProcessing.HandleAmqpQueryUniqueValues);
                RegisterWorkSubscriberCallback(typeof(TDMReaderGetGroupsRequest), _tdmsProcessing.HandleAmqpGetGroups);
                RegisterWorkSubscriberCallback(typeof(TDMReaderQueryFilesRequest), _tdmsProcessing.HandleAmqpQueryFiles);
                RegisterWorkSubscriberCallback(typeof(TDMReaderQueryChannelsRequest), _tdmsProcessing.HandleAmqpQueryChannels);
                RegisterWorkSubscriberCallback(typeof(TDMReaderGetChannelsRequest), _tdmsProcessing.HandleAmqpGetChannels);

                Initialize();
                // Clearing the locals here hands ownership to the fields, so the finally block
                // skips disposal on success and Dispose(bool) becomes responsible instead.
                tdmsProcessing = null;
                fileFetcher = null;
            }
            finally
            {
                // These run only if an exception left the locals set. Processing is disposed
                // before the fetcher it was built on.
                tdmsProcessing?.Dispose();
                fileFetcher?.Dispose();
            }
        }

        private static string _configurationName;
        /// <summary>
        /// This is called from the constructor's base-initializer argument, so it runs before any
        /// instance field is assigned. That is why the configuration name is stored in a static
        /// field.
        /// </summary>
        private static ManagedServiceBuilder GetServiceBuilder()
        {
            var uniqueInstanceName = GetUniqueInstanceName();
            // TrySetConfiguration later passes this value to the file fetcher and processing. It
            // is null when the environment variable is not set.
            _configurationName = Environment.GetEnvironmentVariable(SkylineEnvironmentConstants.ServiceGroupName);
            // The work queue name combines the service name and the group name. The instance queue
            // name adds the unique instance name on top of that, so each instance gets its own
            // queue while all instances share the work queue.
            var fullWorkName = GetFullName(Name, _configurationName);
            return new ManagedServiceBuilder(Name)
            {
                InstanceName = uniqueInstanceName,
                InstanceSubscriberBuilder = new MessageSubscriberBuilder(GetFullName(fullWorkName, uniqueInstanceName))
                {
                    NumberOfAmqpConsumers = NumInstanceConsumers,
                    CreateAuthHandler = (traceLoggerProvider) => new ApiKeyAuthHandler(traceLoggerProvider)
                },
                WorkSubscriberBuilder = new MessageSubscriberBuilder(fullWorkName)
                {
                    NumberOfAmqpConsumers = NumWorkConsumers,
                    CreateAuthHandler = (traceLoggerProvider) => new ApiKeyAuthHandler(traceLoggerProvider)
                },
                NoConfigurationRequest = false,
                ConfigurationSections = new List<string> {Name}
            };
        }

        /// <summary>
        /// Called with the configuration for the service.
        /// </summary>
        /// <param name="sections">The list of configuration settings, rooted at tdmreader.
        /// These settings will not change during the lifetime of this service</param>
        /// <returns>an error if the configuration can not be set, null otherwise</returns>
        protected override Error TrySetConfiguration(List<SectionKeyValues> sections)
        {
            // The steps run in order and stop at the first error. The file fetcher and processing
            // are configured only after the base configuration is accepted.
            var result = base.TrySetConfiguration(sections);
            if (result == null)
            {
                result = _fileFetcher.TrySetConfiguration(sections, _configurationName);
            }

            // Processing is configured after the fetcher because it was constructed around that
            // fetcher.
            if (result == null)
            {
                result = _tdmsProcessing.TrySetConfiguration(sections, _configurationName);
            }
            return result;
        }

        #region HTTP

        /// <summary>
        /// Gets metadata about the given TDMS file. Does not support wildcard characters. These must be URL-encoded.
        /// </summary>
        /// <param name="request">The http request</param>
        /// <param name="fileId">The file whose stats should be computed. This is the GUID ID given to the file through file fetcher.</param>
        Http.V1.FileInformation ITDMReaderWebService.GetAllFileInfo(IHttpRequest request, string fileId)
        {
            // Authorization is checked before any file access. An unauthorized caller receives
            // only the Unauthorized error.
            if (!TdmsProcessing.IsAllowedReadMetadata(request.AuthResult))
            {
                request.SendResponse(new HttpResponse(new Error(WebServicesErrorCodes.Unauthorized)));
                return null;
            }

            try
            {
                var result = _tdmsProcessing.GetFileInformation(fileId, HttpAuthentication.Create(request));
                request.SendResponse(HttpResponse.Json(HttpStatusCode.OK, result));
            }

            catch (SkylineException skylineException)
            {
                request.SendResponse(new HttpResponse(skylineException.Error));
                return null;
            }

            return null;
        }

        /// <summary>
        /// Get group names from file.
        /// </summary>
        /// <param name="request">The http request</param>
        /// <param name="fileId">The guid of the file as tracked by FileFetcher</param>
        /// <param name="skip">The number of groups to skip</param>
        /// <param name="take">The number of groups to take</param>
        /// <param name="returnCount">whether to return count of all groups</param>
        /// <returns>A list of group names</returns>
        Http.V1.NamesList ITDMReaderWebService.GetGroups(IHttpRequest request, string fileId, int skip, int take, bool returnCount)
        {
            if (!TdmsProcessing.IsAllowedReadMetadata(request.AuthResult))
            {
                request.SendResponse(new HttpResponse(new Error(WebServicesErrorCodes.Unauthorized)));
                return null;
            }
            try
            {
                var result = _tdmsProcessing.GetGroups(fileId, skip, take, returnCount, HttpAuthentication.Create(request));
                request.SendResponse(HttpResponse.Json(HttpStatusCode.OK, result));
            }

            catch (SkylineException skylineException)
            {
                request.SendResponse(new HttpResponse(skylineException.Error));
                return null;
            }

            return null;
        }

        /// <summary>
        /// Given a file ID and a group name, get the channel names of that group
        /// </summary>
        /// <param name="request">The http request</param>
        /// <param name="fileId">The guid of the file as tracked by FileFetcher</param>
        /// <param name="groupName">The group name</param>
        /// <param name="skip">The number of channels to skip</param>
        /// <param name="take">The number of channels to take</param>
        /// <param name="returnCount">whether to return count of all channels</param>
        /// <returns>A list of channel names</returns>
        Http.V1.NamesList ITDMReaderWebService.GetChannels(IHttpRequest request, string fileId,
            string groupName,
            int skip, int take, bool returnCount)
        {
            if (!TdmsProcessing.IsAllowedReadMetadata(request.AuthResult))
            {
                request.SendResponse(new HttpResponse(new Error(WebServicesErrorCodes.Unauthorized)));
                return null;
            }
            try
            {
                var result = _tdmsProcessing.GetChannels(fileId, groupName, skip, take, returnCount, HttpAuthentication.Create(request));
                request.SendResponse(HttpResponse.Json(HttpStatusCode.OK, result));
            }

            catch (SkylineException skylineException)
            {
                request.SendResponse(new HttpResponse(skylineException.Error));
                return null;
            }

            return null;
        }

        /// <summary>
        /// Given a list of TDMS file IDs, get the results from file fetcher identified by those IDs
        /// </summary>
        /// <param name="request">The http request</param>
        /// <param name="fileIds">The list of GUIDs of the files as tracked by file fetcher</param>
        /// <returns>The stat results</returns>
        List<Http.V1.FileInformation> ITDMReaderWebService.GetMultipleFileInfo(IHttpRequest request, FileList fileIds)
        {
            if (!TdmsProcessing.IsAllowedReadMetadata(request.AuthResult))
            {
                request.SendResponse(new HttpResponse(new Error(WebServicesErrorCodes.Unauthorized)));
                return null;
            }

            // Channel length is never calculated on this path, so only file metadata is returned.
            TDMReaderQueryFilesRequestBody tdmReaderQueryFilesRequest = new TDMReaderQueryFilesRequestBody()
            {
                FileIds = fileIds.FileIds,
                CalculateChannelLength = false
            };
            try
            {
                var result = _tdmsProcessing.QueryFiles(tdmReaderQueryFilesRequest, HttpAuthentication.Create(request));
                request.SendResponse(HttpResponse.Json(HttpStatusCode.OK, result));
            }

            catch (SkylineException skylineException)
            {
                request.SendResponse(new HttpResponse(skylineException.Error));
                return null;
            }

            return null;
        }

        /// <summary>
        /// Given a list of channels, get their values
        /// </summary>
        /// <param name="request">The http request</param>
        /// <param name="channelSpecifications">A list of channels to compute statistics about. Contains channels, start indices, and end indices</param>
        /// <returns>A dictionary of file stats keyed by file ID and channel names</returns>
        Http.V1.ReturnedXYData ITDMReaderWebService.QueryData(IHttpRequest request, QueryDataSpecifier channelSpecifications)
        {
            if (!TdmsProcessing.IsAllowedQueryData(request.AuthResult))
            {
                request.SendResponse(new HttpResponse(new Error(WebServicesErrorCodes.Unauthorized)));
                return null;
            }

            // Null-conditional access means a missing specifier or a missing channel list produces
            // null XYChannels, not an exception at this point.
            var httpData = new TDMReaderQueryDataRequestBody
            {
                ChannelSpecifications = new TDMReaderMessages.ChannelSpecifications
                {
                    XYChannels = channelSpecifications?.ChannelSpecifications?.XyChannels?.Select(
                        xyChannel => Helpers.ToXYChannels(xyChannel)).ToList()
                }
            };

            try
            {
                var result = _tdmsProcessing.QueryData(httpData, HttpAuthentication.Create(request), TdmsProcessing.GetMSnow());
                request.SendResponse(HttpResponse.Json(HttpStatusCode.OK, result));
            }
            catch (AggregateException e)
            {
                foreach (var ex in e.InnerExceptions)
                {
                    // Inner exceptions that are not exactly SkylineException are skipped. A
                    // subclass does not match this type comparison.
                    if (ex.GetType() != typeof(SkylineException)) continue;
                    {
                        var currentEx = (SkylineException)ex;
                        if (currentEx.InnerException != null && currentEx.InnerException.GetType() == typeof(SkylineException))
                        {
                            var innerError = (SkylineException)currentEx.InnerException;
                            request.SendResponse(new HttpResponse(innerError.Error));
                        }
                        else
                        {
                            request.SendResponse(new HttpResponse(currentEx.Error));
                        }

                        // Only one response is sent, even when several inner exceptions are
                        // SkylineExceptions.
                        return null;
                    }
                }
                // This is reached only when no inner exception was a SkylineException. Those
                // details are logged, and the caller receives a generic internal error.
                TraceLogger.Log(_traceVerbose, "Exception: " + e);
                var internalError = new Error(SkylineErrorCodes.InternalServiceError);
                request.SendResponse(new HttpResponse(internalError));
            }
            catch (SkylineException skylineException)
            {
                request.SendResponse(new HttpResponse(skylineException.Error));
            }

            return null;
        }

        /// <summary>
        /// Given a list of channels, get a unique values list
        /// </summary>
        /// <param name="request">The http request</param>
        /// <param name="channelSpecifications">A list of channels to compute unique values about.</param>
        /// <returns>A dictionary of unique values list</returns>
        ReturnedUniqueValues ITDMReaderWebService.QueryUniqueValues(IHttpRequest request, UniqueValuesSpecifier channelSpecifications)
        {
            if (!TdmsProcessing.IsAllowedQueryData(request.AuthResult))
            {
                request.SendResponse(new HttpResponse(new Error(WebServicesErrorCodes.Unauthorized)));
                return null;
            }

            var httpData = new TDMReaderQueryUniqueValuesRequestBody()
            {
                ChannelSpecifications = channelSpecifications.ChannelSpecifications.Select(oneChannelSpecifier =>
                    Helpers.ToOneChannelSpecifier(oneChannelSpecifier)).ToList(),
                MaxNumberOfUniqueValues = (channelSpecifications.MaxNumberOfUniqueValues != null)? (int)channelSpecifications.MaxNumberOfUniqueValues: 0
            };

            try
            {
                var result = _tdmsProcessing.QueryUniqueValues(httpData, HttpAuthentication.Create(request), TdmsProcessing.GetMSnow());
                request.SendResponse(HttpResponse.Json(HttpStatusCode.OK, result));
            }

            catch (SkylineException skylineException)
            {
                request.SendResponse(new HttpResponse(skylineException.Error));
            }

            return null;
        }


        /// <summary>
        /// Given a list of channels, create a workspace
        /// </summary>
        /// <param name="request">The http request</param>
        /// <param name="channelSpecifications">A list of channels to create a workspace about.</param>
        /// <returns>The results of the stats calculations</returns>
        ReturnedUniqueValues ITDMReaderWebService.CreateCalculatedResult(IHttpRequest request, CreateCalculatedResultSpecifier channelSpecifications)
        {
            if (!TdmsProcessing.IsAllowedQueryData(request.AuthResult))
            {
                request.SendResponse(new HttpResponse(new Error(WebServicesErrorCodes.Unauthorized)));
                return null;
            }

            // The workspace request reuses the query-data body shape, and the workspace id is
            // passed separately.
            var httpData = new TDMReaderQueryDataRequestBody
            {
                ChannelSpecifications = new TDMReaderMessages.ChannelSpecifications
                {
                    XYChannels = channelSpecifications?.ChannelSpecifications?.XyChannels?.Select(
                        xyChannel => Helpers.ToXYChannels(xyChannel)).ToList()
                }
            };
            try
            {
                var result = _tdmsProcessing.CreateCalculatedResult(httpData, channelSpecifications?.WorkspaceId, HttpAuthentication.Create(request), TdmsProcessing.GetMSnow());
                request.SendResponse(HttpResponse.Json(HttpStatusCode.OK, result));
            }

            catch (SkylineException skylineException)
            {
                request.SendResponse(new HttpResponse(skylineException.Error));
            }

            return null;
        }

        /// <summary>
        /// Given a list of channels, get their properties
        /// </summary>
        /// <param name="request">The http request</param>
        /// <param name="queryChannelsRequest">A list of channels to retrieve properties about.</param>
        /// <returns>title, description, and channel length properties of the channel(s), separated by file ID</returns>
        List<Http.V1.FileInformation> ITDMReaderWebService.QueryChannels(IHttpRequest request, QueryChannelsRequest queryChannelsRequest)
        {
            if (!TdmsProcessing.IsAllowedReadMetadata(request.AuthResult))
            {
                request.SendResponse(new HttpResponse(new Error(WebServicesErrorCodes.Unauthorized)));
                return null;
            }

            // A null request or a null specification list yields null ChannelSpecifications.
            var httpData = new TDMReaderQueryChannelsRequestBody()
            {
                ChannelSpecifications = queryChannelsRequest?.ChannelSpecifications?.Select(oneChannelSpecifier =>
                    Helpers.ToOneChannelSpecifier(oneChannelSpecifier)).ToList(),
                CalculateChannelLength = queryChannelsRequest?.CalculateChannelLength ?? false
            };

            try
            {
                var result = _tdmsProcessing.QueryChannels(httpData, HttpAuthentication.Create(request));
                request.SendResponse(HttpResponse.Json(HttpStatusCode.OK, result));
            }

            catch (SkylineException skylineException)
            {
                request.SendResponse(new HttpResponse(skylineException.Error));
                return null;
            }

            return null;
        }

        /// <summary>
        /// Retrieves the root TDM Reader endpoint.
        /// </summary>
        /// <param name="request">The http request</param>
        /// <returns>An HttpResponse with the root TDM Reader Endpoint</returns>
        RootEndpointResponse ITDMReaderWebService.RootEndpoint(IHttpRequest request)
        {
            // Unlike the other handlers, this one returns its result directly instead of sending a
            // response.
            return new RootEndpointResponse()
            {
                Version = "23.5.1.49187",
                V1 = new Http.V1.V1Operations()
            };
        }

        /// <summary>
        /// Retrieves the operations for TDM Reader for a particular version.
        /// </summary>
        /// <param name="request">The http request</param>
        /// <param name="version">The version of operations to query</param>
        /// <returns>An HttpResponse with the root TDM Reader Endpoint</returns>
        Http.V1.V1Operations ITDMReaderWebService.RootEndpointWithVersion(IHttpRequest request, string version)
        {
            switch (version)
            {
                // Only "v1" is recognised. Any other value, including a different case, gets
                // NotFound.
                case "v1":
                    return new Http.V1.V1Operations();
                default:
                    request.SendResponse(new HttpResponse(new Error(WebServicesErrorCodes.NotFound)));
                    return null;
            }
        }

        #endregion


        #region Dispose

        private bool _disposed;

        /// <summary>
        /// Disposes the logger and all resources used by this instance.
        /// </summary>
        /// <param name="disposing">true if this is called by Dispose, false if it's called by the finalizer.</param>
        protected override void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing after the first one.
            if (_disposed)
            {
                return;
            }

            // Managed members are released only on an explicit Dispose, never from the finalizer
            // path.
            if (disposing)
            {
                // The HTTP handler is released first, then the fetcher and processing.
                _httpHandler?.Dispose();
                _fileFetcher?.Dispose();
                _tdmsProcessing?.Dispose();
            }

            _disposed = true;
            // The base class is disposed last, after this class's members.
            base.Dispose(disposing);
        }

        #endregion
    }
}
