using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.CodeDom.Compiler;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Skyline = NationalInstruments.Skyline.MessageLibrary;
using NationalInstruments.Skyline.SkylineUtilities.WebServices;
#pragma warning disable 0109
namespace NationalInstruments.Skyline.TDMReader.Http.V1
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("niwsamqp-openapi-generator", "2.1.4")]
    public partial class ReturnedXYData
    {

        /// <summary>
        /// XY data pairs.
        /// </summary>
        /// <value>XY data pairs.</value>
        [Newtonsoft.Json.JsonProperty("data")]
        public List<XYData> Data { get; set; }

        /// <summary>
        /// Time UTC offset in hours that is added to X values to obtain a UTC time. Optional; only sent if X is a time channel.
        /// </summary>
        /// <value>Time UTC offset in hours that is added to X values to obtain a UTC time. Optional; only sent if X is a time channel.</value>
        [Newtonsoft.Json.JsonProperty("timeUtcOffsetHours")]
        public decimal? TimeUtcOffsetHours { get; set; }

        /// <summary>
        /// A possibly nested HTTP level error, e.g. the reason a calculation failed.
        /// </summary>
        /// <value>A possibly nested HTTP level error, e.g. the reason a calculation failed.</value>
        [Newtonsoft.Json.JsonProperty("error")]
        public HttpError Error { get; set; }
    }
}
