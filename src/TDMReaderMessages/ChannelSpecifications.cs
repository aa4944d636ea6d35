/*
 * JSON request body holding the sets of x-y channels to read.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    public class ChannelSpecifications
    {
        [JsonProperty("xyChannels")]
        public List<XYChannels> XYChannels { get; set; }
    }
}
