using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.CodeDom.Compiler;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Skyline = NationalInstruments.Skyline.MessageLibrary;
#pragma warning disable 0109
namespace NationalInstruments.Skyline.TDMReader.Http.V1
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("niwsamqp-openapi-generator", "2.1.4")]
    public partial class OneChannelData
    {

        [Newtonsoft.Json.JsonProperty("dataType")]
        public string DataType { get; set; }

        [Newtonsoft.Json.JsonProperty("numericData")]
        public List<decimal> NumericData { get; set; }

        [Newtonsoft.Json.JsonProperty("stringData")]
        public List<string> StringData { get; set; }

        /// <summary>
        /// True if the returned data is decimated. False otherwise.
        /// </summary>
        /// <value>True if the returned data is decimated. False otherwise.</value>
        [Newtonsoft.Json.JsonProperty("decimated")]
        public bool? Decimated { get; set; }

        /// <summary>
        /// True if the decimation was lossy. Lossy decimation includes only the datapoints where the minimum and maximum occurred, plus the first and last datapoints in each region. False otherwise.
        /// </summary>
        /// <value>True if the decimation was lossy. Lossy decimation includes only the datapoints where the minimum and maximum occurred, plus the first and last datapoints in each region. False otherwise.</value>
        [Newtonsoft.Json.JsonProperty("lossyDecimation")]
        public bool? LossyDecimation { get; set; }

        /// <summary>
        /// The length of the buffer before it was decimated. Equal to the length of the buffer if not decimated.
        /// </summary>
        /// <value>The length of the buffer before it was decimated. Equal to the length of the buffer if not decimated.</value>
        [Newtonsoft.Json.JsonProperty("undecimatedLength")]
        public int? UndecimatedLength { get; set; }
    }
}
