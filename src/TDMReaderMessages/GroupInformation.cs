/*
 * JSON shape of one group within a file: its name, its properties with their count, and its
 * channels.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    public class GroupInformation
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("properties")]
        public PropertiesAndCount Properties { get; set; }

        [JsonProperty("channels")]
        public List<ChannelInformation> Channels { get; set; }
    }
}
