/*
 * A bus request naming channels in a list of OneChannelSpecifier and carrying an integer
 * "maxNumberOfUniqueValues", which stays 0 when the JSON omits it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using NationalInstruments.Skyline.MessageBus;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    public class TDMReaderQueryUniqueValuesRequest : Message
    {
        [JsonProperty("channelSpecifications")]
        public List<OneChannelSpecifier> ChannelSpecifications { get; set; }

        [JsonProperty("maxNumberOfUniqueValues")]
        public int MaxNumberOfUniqueValues { get; set; }
    }
}
