/*
 * JSON list of properties with their count. TotalCount is a plain int and is written even when it
 * is zero.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    public class PropertiesAndCount
    {
        [JsonProperty("properties")]
        public List<Property> Properties { get; set; }

        [JsonProperty("totalCount")]
        public int TotalCount { get; set; }
    }
}
