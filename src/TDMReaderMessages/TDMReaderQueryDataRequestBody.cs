/*
 * Holds the same "channelSpecifications" payload as TDMReaderQueryDataRequest, in a plain class
 * without a message base.
 */
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    public class TDMReaderQueryDataRequestBody
    {
        [JsonProperty("channelSpecifications")]
        public ChannelSpecifications ChannelSpecifications { get; set; }
    }
}
