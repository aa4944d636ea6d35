/*
 * Holds the same two fields as TDMReaderQueryUniqueValuesResponse, in a plain class with no
 * routing source or error.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    public class TDMReaderQueryUniqueValuesResponseBody
    {
        [JsonProperty("uniqueValues")]
        public List<OneChannelData> UniqueValues { get; set; }

        [JsonProperty("timeUtcOffsetHours")]
        public double TimeUtcOffsetHours { get; set; }
    }
}
