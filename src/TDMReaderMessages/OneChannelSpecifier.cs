using Newtonsoft.Json;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    /// <summary>
    /// One channel, named by file, group and channel. ChannelSpecifierInternal derives from
    /// this class and checks that it has exactly three public properties.
    /// </summary>
    public class OneChannelSpecifier
    {
        [JsonProperty("fileId")]
        public string FileId { get; set; }

        [JsonProperty("groupName")]
        public string GroupName { get; set; }

        [JsonProperty("channelName")]
        public string ChannelName { get; set; }
    }
}
