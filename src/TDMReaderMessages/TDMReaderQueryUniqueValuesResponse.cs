/*
 * Answers a unique-values query with a list of OneChannelData and a UTC offset in hours, or with
 * an error. The error constructor leaves UniqueValues null and TimeUtcOffsetHours at 0.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using NationalInstruments.Skyline.MessageBus;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    public class TDMReaderQueryUniqueValuesResponse : ResponseMessage
    {
        public TDMReaderQueryUniqueValuesResponse()
        {
        }

        public TDMReaderQueryUniqueValuesResponse(IRoutingSource source, List<OneChannelData> uniqueValues, double timeUtcOffsetHours) : base(source)
        {
            UniqueValues = uniqueValues;
            TimeUtcOffsetHours = timeUtcOffsetHours;
        }

        public TDMReaderQueryUniqueValuesResponse(IRoutingSource source, Error error) : base(source, error)
        {
        }

        [JsonProperty("uniqueValues")]
        public List<OneChannelData> UniqueValues { get; set; }

        /// <summary>
        /// A double, so a fractional offset fits, such as 5.5 for five and a half hours.
        /// </summary>
        [JsonProperty("timeUtcOffsetHours")]
        public double TimeUtcOffsetHours { get; set; }
    }
}
