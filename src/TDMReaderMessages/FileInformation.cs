/*
 * JSON shape of one file: its id, its properties with their count, its groups, and the offset of
 * its times from UTC in hours.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    public class FileInformation
    {
        [JsonProperty("fileId")]
        public string FileId { get; set; }

        [JsonProperty("properties")]
        public PropertiesAndCount Properties { get; set; }

        [JsonProperty("groups")]
        public List<GroupInformation> Groups { get; set; }

        [JsonProperty("timeUtcOffsetHours")]
        public double TimeUtcOffsetHours { get; set; }
    }
}
