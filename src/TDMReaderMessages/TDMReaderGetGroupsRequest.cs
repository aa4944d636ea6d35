using Newtonsoft.Json;
using NationalInstruments.Skyline.MessageBus;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    public class TDMReaderGetGroupsRequest : Message
    {
        [JsonProperty("fileId")]
        public string FileId { get; set; }

        /// <summary>Paging of the names; null means all names, without a count.</summary>
        [JsonProperty("limits")]
        public SkipTakeReturnCount Limits { get; set; }
    }
}
