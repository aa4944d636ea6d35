/*
 * A bus request listing the files to query by their id strings, under "fileIds".
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using NationalInstruments.Skyline.MessageBus;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    public class TDMReaderQueryFilesRequest : Message
    {
        [JsonProperty("fileIds")]
        public List<string> FileIds { get; set; }
    }
}
