using System.Collections.Generic;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    /// <summary>
    /// The failure of one group (one set of xy channels, by index) of a data query.
    /// </summary>
    public class PerGroupErrorEntry
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("code")]
        public int? Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("group")]
        public int Group { get; set; }

        [JsonProperty("args")]
        public List<string> Args { get; set; }
    }
}
