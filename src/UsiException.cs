using NationalInstruments.Skyline.MessageBus;
using System;
using System.Runtime.Serialization;

namespace NationalInstruments.Skyline.TDMReader
{
    /// <summary>
    /// This class or one of its members will be moved to a different
    /// namespace or file location without notice causing code dependent on this version to break.
    /// </summary>
    [Serializable]
    public class UsiException : SkylineException
    {
        /// <summary>
        /// Creates a new instance of UsiException
        /// </summary>
        public UsiException() { }

        /// <summary>
        /// Creates a new instance of UsiException
        /// </summary>
        /// <param name="message">part of the message</param>
        public UsiException(string message) : base(new Error(TDMReaderErrorCodes.UsiExceptionError, message))
        {
        }

        /// <summary>
        /// Creates a new instance of UsiException
        /// </summary>
        /// <param name="message">part of the message</param>
        /// <param name="inner">inner exception</param>
        public UsiException(string message, Exception inner) : base(new Error(TDMReaderErrorCodes.UsiExceptionError, message), inner)
        {
        }

        /// <summary>
        /// Creates a new instance of UsiException
        /// </summary>
        /// <param name="info">serialization info</param>
        /// <param name="context">streaming context</param>
        protected UsiException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Gets serialization data for this exception
        /// </summary>
        /// <param name="info">serialization info</param>
        /// <param name="context">streaming context</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // No fields are added here, so the state written by SkylineException is all there is
            // to serialize; any field added to this class later must be written here and read back
            // in the protected constructor, or it is lost when the exception crosses a
            // serialization boundary.
            base.GetObjectData(info, context);
        }
    }
}
