using System.Collections.Generic;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    /// <summary>
    /// Group or channel names. NamesListConditionalCount derives from this class and sets
    /// TotalCount only when a count was asked for.
    /// </summary>
    public class NamesList
    {
        [JsonProperty("names")]
        public List<string> Names { get; set; }

        /// <summary>
        /// Written only when set. Newtonsoft looks for ShouldSerializeTotalCount only on the type
        /// that declares this property, so the method in NamesListConditionalCount is not seen.
        /// </summary>
        [JsonProperty("totalCount", NullValueHandling = NullValueHandling.Ignore)]
        public int? TotalCount { get; set; }
    }
}
