/*
 * A bus request whose only payload is one ChannelSpecifications object under
 * "channelSpecifications".
 */
using Newtonsoft.Json;
using NationalInstruments.Skyline.MessageBus;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    public class TDMReaderQueryDataRequest : Message
    {
        [JsonProperty("channelSpecifications")]
        public ChannelSpecifications ChannelSpecifications { get; set; }
    }
}
