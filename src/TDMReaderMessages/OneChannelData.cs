/*
 * JSON shape of one channel's values: numbers or strings according to the data type, whether
 * decimation was applied, the value count before decimation, and whether that decimation lost
 * values.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    public class OneChannelData
    {
        [JsonProperty("dataType")]
        public string DataType { get; set; }

        [JsonProperty("numericData")]
        public List<double> NumericData { get; set; }

        [JsonProperty("stringData")]
        public List<string> StringData { get; set; }

        [JsonProperty("decimated")]
        public bool Decimated { get; set; }

        [JsonProperty("undecimatedLength")]
        public int UndecimatedLength { get; set; }

        [JsonProperty("lossyDecimation")]
        public bool LossyDecimation { get; set; }
    }
}
