using NationalInstruments.Skyline.MessageBus;
using System.Net;

namespace NationalInstruments.Skyline.TDMReader
{
    /// <summary>
    /// Class containing possible reasons for error
    /// </summary>
    public static class TDMReaderErrorCodes
    {
        /// <summary>
        /// An internal file fetcher error.
        /// </summary>
        public static readonly ErrorCode FileServiceFailed = ErrorCode.Register("TDMReader", "FileServiceFailed", 
            "File service failed.", HttpStatusCode.InternalServerError, -253500);

        /// <summary>
        /// Injected file fetcher error.
        /// </summary>
        public static readonly ErrorCode FileServiceError = ErrorCode.Register("TDMReader", "FileServiceError",
            "File service responded with error: '{0}'.", HttpStatusCode.InternalServerError, -253501);

        /// <summary>
        /// Timeout download testFile.
        /// </summary>
        public static readonly ErrorCode DownloadTimedOut = ErrorCode.Register("TDMReader", "DownloadTimedOut",
            "Download of file timed out: '{0}'.", HttpStatusCode.RequestTimeout, -253502);

        /// <summary>
        /// Unknown error occurred while downloading testFile.
        /// </summary>
        public static readonly ErrorCode DownloadFailed = ErrorCode.Register("TDMReader", "DownloadFailed",
            "Download of file failed: '{0}'.", HttpStatusCode.InternalServerError, -253503);

        /// <summary>
        /// Illegal value for given parameter.
        /// </summary>
        public static readonly ErrorCode IllegalValue = ErrorCode.Register("TDMReader", "IllegalValue",
            "Illegal value for: '{0}'.", HttpStatusCode.BadRequest, -253504);

        /// <summary>
        /// Bad value for given parameter.
        /// </summary>
        public static readonly ErrorCode BadValue = ErrorCode.Register("TDMReader", "BadValue",
            "Bad value for: '{0}'.", HttpStatusCode.BadRequest, -253505);

        /// <summary>
        /// Channel not found.
        /// </summary>
        public static readonly ErrorCode ChannelNotFound = ErrorCode.Register("TDMReader", "ChannelNotFound",
            "Channel not found: '{0}'.", HttpStatusCode.BadRequest, -253506);

        /// <summary>
        /// Group not found.
        /// </summary>
        public static readonly ErrorCode GroupNotFound = ErrorCode.Register("TDMReader", "GroupNotFound",
            "Group not found: '{0}'.", HttpStatusCode.BadRequest, -253507);

        /// <summary>
        /// Invalid ID/URI format.
        /// </summary>
        public static readonly ErrorCode InvalidIdFormat = ErrorCode.Register("TDMReader", "InvalidIdFormat",
            "Invalid id format: '{0}'.", HttpStatusCode.BadRequest, -253508);

        /// <summary>
        /// Unknown ID/URI format.
        /// </summary>
        public static readonly ErrorCode UnknownIdService = ErrorCode.Register("TDMReader", "UnknownIdService",
            "Invalid id service: '{0}'.", HttpStatusCode.BadRequest, -253509);

        /// <summary>
        /// Could not open file.
        /// </summary>
        public static readonly ErrorCode UnableToOpenFile = ErrorCode.Register("TDMReader", "UnableToOpenFile",
            "Unable to open file '{0}' with data plugin '{1}'.", HttpStatusCode.BadRequest, -253510);

        /// <summary>
        /// X and Y channels have different lengths.
        /// </summary>
        public static readonly ErrorCode XAndYDifferentLengths = ErrorCode.Register("TDMReader", "XAndYDifferentLengths",
            "X and Y channels have different lengths.", HttpStatusCode.BadRequest, -253511);

        /// <summary>
        /// Filter error.
        /// </summary>
        public static readonly ErrorCode FilterError = ErrorCode.Register("TDMReader", "FilterError",
            "Filter error '{0}'.", HttpStatusCode.BadRequest, -253512);

        /// <summary>
        /// Filter channels have different lengths.
        /// </summary>
        public static readonly ErrorCode FilterChannelsHaveDifferentLengths = ErrorCode.Register("TDMReader", "FilterChannelsHaveDifferentLengths",
            "Filter channels have different lengths.", HttpStatusCode.BadRequest, -253513);

        /// <summary>
        /// File not found.
        /// </summary>
        public static readonly ErrorCode FileNotFound = ErrorCode.Register("TDMReader", "FileNotFound",
            "File not found: '{0}'.", HttpStatusCode.NotFound, -253514);

        /// <summary>
        /// The number of OutputObject parameters does not match the
        /// number of channels return.
        /// </summary>
        public static readonly ErrorCode MismatchedOutputObjectNames = ErrorCode.Register("TDMReader", "MismatchedOutputObjectNames",
            "Count of OutputObjectNames and returned channels do not match.", HttpStatusCode.BadRequest, -253518);

        /// <summary>
        /// There was an error while trying to upload the results to the file service.
        /// </summary>
        public static readonly ErrorCode UnableToUploadFile = ErrorCode.Register("TDMReader", "UnableToUploadFile",
            "Failure uploading results.", HttpStatusCode.InternalServerError, -253519);

        /// <summary>
        /// Error from the DataFinder service.
        /// </summary>
        public static readonly ErrorCode DataFinderError = ErrorCode.Register("TDMReader", "DataFinderError",
            "DataFinder responded with error: '{0}'.", HttpStatusCode.InternalServerError, -253520);

        /// <summary>
        /// Exception thrown by USI.
        /// </summary>
        public static readonly ErrorCode UsiExceptionError = ErrorCode.Register("TDMReader", "UsiExceptionError",
            "{0}", HttpStatusCode.InternalServerError, -253521);
    }
}
