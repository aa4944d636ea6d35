using System.Collections.Generic;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    /// <summary>
    /// Error of a data query whose groups failed in part; the failures are in
    /// <see cref="InnerErrors"/>.
    /// </summary>
    public class ErrorEntry
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("args")]
        public List<string> Args { get; set; }

        [JsonProperty("innerErrors")]
        public List<PerGroupErrorEntry> InnerErrors { get; set; }
    }
}
