/*
 * Data for one x/y channel set, mirroring XYChannels: one x channel's data, a list of the y
 * channels' data, and an integer "requestIndex".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    public class XYData
    {
        [JsonProperty("x")]
        public OneChannelData X { get; set; }

        [JsonProperty("y")]
        public List<OneChannelData> Y { get; set; }

        [JsonProperty("requestIndex")]
        public int RequestIndex { get; set; }
    }
}
