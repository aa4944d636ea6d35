/*
 * Holds the same "fileIds" list as TDMReaderQueryFilesRequest plus a "calculateChannelLength"
 * flag, which is false unless set. It is a plain class without a message base.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    public class TDMReaderQueryFilesRequestBody
    {
        [JsonProperty("fileIds")]
        public List<string> FileIds { get; set; }

        [JsonProperty("calculateChannelLength")]
        public bool CalculateChannelLength { get; set; }
    }
}
