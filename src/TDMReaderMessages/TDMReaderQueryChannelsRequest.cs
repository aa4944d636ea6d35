/*
 * A bus request that names channels through a list of OneChannelSpecifier objects, read from
 * "channelSpecifications".
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using NationalInstruments.Skyline.MessageBus;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    public class TDMReaderQueryChannelsRequest : Message
    {
        [JsonProperty("channelSpecifications")]
        public List<OneChannelSpecifier> ChannelSpecifications { get; set; }
    }
}
