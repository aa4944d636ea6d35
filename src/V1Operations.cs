using NationalInstruments.Skyline.SkylineUtilities.Http;
using System.Collections.Generic;

namespace NationalInstruments.Skyline.TDMReader
{
    /// <summary>
    /// V1 Operations
    /// </summary>
    public class V1Operations : OperationMap
    {
        /// <summary>
        /// Operations supported
        /// </summary>
        public override sealed Dictionary<string, Operation> Operations { get; set; }

        /// <summary>
        /// Sets operation availability based on privilege list
        /// </summary>
        public V1Operations(ICollection<string> privileges)
        {
            // The check is an exact, case-sensitive match on the privilege name when the
            // collection is a plain list or default set; a caller without "Read" still sees the
            // operation listed, only marked unavailable.
            bool isRead = privileges.Contains("Read");

            // The map holds a single entry, so "readData" is the only operation this class can
            // advertise; its Version of 2 is what clients see for the operation.
            Operations = new Dictionary<string, Operation>()
            {
                { "readData", new Operation { Available = isRead, Version = 2 }}
            };
        }
    }
}
