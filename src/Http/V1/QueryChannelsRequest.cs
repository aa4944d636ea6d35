using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.CodeDom.Compiler;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Skyline = NationalInstruments.Skyline.MessageLibrary;
#pragma warning disable 0109
namespace NationalInstruments.Skyline.TDMReader.Http.V1
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("niwsamqp-openapi-generator", "2.1.4")]
    public partial class QueryChannelsRequest
    {

        [Newtonsoft.Json.JsonProperty("channelSpecifications", Required = Newtonsoft.Json.Required.Always)]
        public List<OneChannelSpecifier> ChannelSpecifications { get; set; }

        /// <summary>
        /// If true, channel length is calculated and included in the response. This is slower. Default is false.
        /// </summary>
        /// <value>If true, channel length is calculated and included in the response. This is slower. Default is false.</value>
        [Newtonsoft.Json.JsonProperty("calculateChannelLength", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Populate)]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool CalculateChannelLength { get; set; }
    }
}
