/*
 * Holds the same two fields as TDMReaderQueryUniqueValuesRequest, in a plain class without a
 * message base. The maximum is 0 when absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    public class TDMReaderQueryUniqueValuesRequestBody
    {
        [JsonProperty("channelSpecifications")]
        public List<OneChannelSpecifier> ChannelSpecifications { get; set; }

        [JsonProperty("maxNumberOfUniqueValues")]
        public int MaxNumberOfUniqueValues { get; set; }
    }
}
