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
    public partial class ReturnedUniqueValues
    {

        [Newtonsoft.Json.JsonProperty("uniqueValues")]
        public List<OneChannelData> UniqueValues { get; set; }

        /// <summary>
        /// Time UTC offset in hours that is added to unique value times to obtain a UTC time. Optional; only sent for time channels.
        /// </summary>
        /// <value>Time UTC offset in hours that is added to unique value times to obtain a UTC time. Optional; only sent for time channels.</value>
        [Newtonsoft.Json.JsonProperty("timeUtcOffsetHours")]
        public decimal? TimeUtcOffsetHours { get; set; }
    }
}
