/*
 * An exception that carries a Skyline Error object together with an HTTP status code, and that
 * refuses both serialization and deserialization.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Runtime.Serialization;
using NationalInstruments.Skyline.MessageBus;

namespace NationalInstruments.Skyline.TDMReader
{
    [Serializable]
    public class SkylineErrorException : SkylineException
    {
        public Error ErrorObject { get; private set; }

        public HttpStatusCode HttpStatusCode { get; private set; }

        public SkylineErrorException(Error errorObject, HttpStatusCode httpStatusCode) : base(errorObject)
        {
            this.ErrorObject = errorObject;
            this.HttpStatusCode = httpStatusCode;
        }

        /// <summary>
        /// Without an explicit status, an error is reported as BadRequest (400).
        /// </summary>
        public SkylineErrorException(Error errorObject) : base(errorObject)
        {
            this.ErrorObject = errorObject;
            HttpStatusCode = HttpStatusCode.BadRequest;
        }


        /// <summary>
        /// The constructors without an Error leave ErrorObject null and HttpStatusCode at its
        /// default value of 0.
        /// </summary>
        public SkylineErrorException() : base()
        {

        }

        public SkylineErrorException(string message) : base(message)
        {
        }

        public SkylineErrorException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Throws after the base constructor has run, so any attempt to deserialize this exception
        /// fails.
        /// </summary>
        protected SkylineErrorException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            throw new NotImplementedException("SkylineErrorException cannot be de-serialized");
        }

        [SuppressMessage("Microsoft.Usage", "CA2236:CallBaseClassMethodsOnISerializableTypes", Justification = "This is not supported as it is not required for our use cases.")]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            throw new NotImplementedException("SkylineErrorException cannot be serialized");
        }
    }
}
