// Stand-in for the service framework's error types (NationalInstruments.Skyline.MessageBus):
// registered error codes, errors built from them, and the exception that carries an error.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;

namespace NationalInstruments.Skyline.MessageBus
{
    public sealed class ErrorCode
    {
        private static readonly ConcurrentDictionary<string, ErrorCode> Registered = new ConcurrentDictionary<string, ErrorCode>();

        private ErrorCode(string name, string message, HttpStatusCode? httpStatusCode, int numericCode)
        {
            Name = name;
            Message = message;
            HttpStatusCode = httpStatusCode;
            NumericCode = numericCode;
        }

        public string Name { get; }
        public string Message { get; }
        public HttpStatusCode? HttpStatusCode { get; }
        public int NumericCode { get; }

        public static ErrorCode Register(string category, string name, string message, HttpStatusCode httpStatusCode, int numericCode)
        {
            return Registered.GetOrAdd(category + "." + name, fullName => new ErrorCode(fullName, message, httpStatusCode, numericCode));
        }

        public override string ToString() => Name + " (" + NumericCode.ToString(CultureInfo.InvariantCulture) + ")";
    }

    public class Error
    {
        public Error(ErrorCode code, params object[] args)
        {
            Code = code;
            Args = (args ?? new object[0]).Select(a => Convert.ToString(a, CultureInfo.InvariantCulture)).ToList();
        }

        public ErrorCode Code { get; }
        public string Name => Code?.Name;
        public List<string> Args { get; }
        public string Info { get; set; }

        public string Message
        {
            get
            {
                try
                {
                    return string.Format(CultureInfo.InvariantCulture, Code?.Message ?? string.Empty, Args.Cast<object>().ToArray());
                }
                catch (FormatException)
                {
                    return Code?.Message;
                }
            }
        }

        public override string ToString() => Name + ": " + Message;
    }

    [Serializable]
    public class SkylineException : Exception
    {
        public SkylineException()
        {
        }

        public SkylineException(string message) : base(message)
        {
        }

        public SkylineException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public SkylineException(Error error) : base(error?.Message)
        {
            Error = error;
        }

        public SkylineException(Error error, Exception innerException) : base(error?.Message, innerException)
        {
            Error = error;
        }

        protected SkylineException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public Error Error { get; }
    }
}

namespace NationalInstruments.Skyline.MessageBus.Errors
{
    using NationalInstruments.Skyline.MessageBus;

    public static class SkylineErrorCodes
    {
        public static readonly ErrorCode InternalServiceError = ErrorCode.Register("Skyline", "InternalServiceError", "An internal error occurred.", HttpStatusCode.InternalServerError, -251000);
        public static readonly ErrorCode OneOrMoreErrorsOccurred = ErrorCode.Register("Skyline", "OneOrMoreErrorsOccurred", "One or more errors occurred.", HttpStatusCode.OK, -251001);
    }
}

namespace NationalInstruments.Skyline.SkylineUtilities
{
    using NationalInstruments.Skyline.MessageBus;

    public static class WebServicesErrorCodes
    {
        public static readonly ErrorCode Unauthorized = ErrorCode.Register("WebServices", "Unauthorized", "Unauthorized.", HttpStatusCode.Unauthorized, -251040);
        public static readonly ErrorCode NotFound = ErrorCode.Register("WebServices", "NotFound", "Not found.", HttpStatusCode.NotFound, -251041);
        public static readonly ErrorCode ErrorHandlingRequest = ErrorCode.Register("WebServices", "ErrorHandlingRequest", "An error occurred handling the request.", HttpStatusCode.InternalServerError, -251042);
        public static readonly ErrorCode NoElementsInJsonArray = ErrorCode.Register("WebServices", "NoElementsInJsonArray", "No elements in JSON array '{0}'.", HttpStatusCode.BadRequest, -251043);
    }
}

namespace NationalInstruments.Skyline.FileIngestion
{
    using NationalInstruments.Skyline.MessageBus;

    public static class FileIngestionErrorCodes
    {
        public static readonly ErrorCode IdNotFound = ErrorCode.Register("FileIngestion", "IdNotFound", "File id not found: '{0}'.", HttpStatusCode.NotFound, -251100);
    }
}
