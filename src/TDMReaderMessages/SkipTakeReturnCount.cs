using Newtonsoft.Json;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    /// <summary>
    /// Paging of a names request. The defaults are those of the HTTP query parameters: skip none,
    /// take all (-1) and no count, so a request without limits gets every name.
    /// SkipTakeReturnCountInternal derives from this class.
    /// </summary>
    public class SkipTakeReturnCount
    {
        [JsonProperty("skip")]
        public int Skip { get; set; }

        [JsonProperty("take")]
        public int Take { get; set; } = -1;

        [JsonProperty("returnCount")]
        public bool ReturnCount { get; set; }
    }
}
