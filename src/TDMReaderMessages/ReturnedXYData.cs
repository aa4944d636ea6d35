/*
 * JSON answer to an x-y data query: the data, the time offset from UTC in hours, and an error
 * entry when groups fail.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    public class ReturnedXYData
    {
        [JsonProperty("data")]
        public List<XYData> Data { get; set; }

        [JsonProperty("timeUtcOffsetHours")]
        public double TimeUtcOffsetHours { get; set; }

        [JsonProperty("error")]
        public ErrorEntry Error { get; set; }
    }
}
