/*
 * JSON shape of one channel in a file listing: its name, number of values, data type name, and
 * properties with their count.
 */
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    public class ChannelInformation
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("dataCount")]
        public long DataCount { get; set; }

        [JsonProperty("dataType")]
        public string DataType { get; set; }

        [JsonProperty("properties")]
        public PropertiesAndCount Properties { get; set; }
    }
}
