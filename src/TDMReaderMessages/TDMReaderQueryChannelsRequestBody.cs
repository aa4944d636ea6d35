/*
 * Holds the same channel list as TDMReaderQueryChannelsRequest plus a "calculateChannelLength"
 * flag, which is false unless set. It is a plain class without a message base.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    public class TDMReaderQueryChannelsRequestBody
    {
        [JsonProperty("channelSpecifications")]
        public List<OneChannelSpecifier> ChannelSpecifications { get; set; }

        [JsonProperty("calculateChannelLength")]
        public bool CalculateChannelLength { get; set; }
    }
}
