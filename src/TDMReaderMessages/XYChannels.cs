using System.Collections.Generic;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    /// <summary>
    /// One set of channels: an optional x channel, one or more y channels and the data window
    /// applied to them.
    /// </summary>
    public class XYChannels
    {
        [JsonProperty("xChannel")]
        public OneChannelSpecifier Xchannel { get; set; }

        [JsonProperty("yChannels")]
        public List<OneChannelSpecifier> Ychannels { get; set; }

        [JsonProperty("dataWindow")]
        public DataWindow DataWindow { get; set; }
    }
}
