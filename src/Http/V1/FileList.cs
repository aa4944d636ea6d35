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
    public partial class FileList
    {

        /// <summary>
        /// A list of file IDs that can be passed into various functions.
        /// </summary>
        /// <value>A list of file IDs that can be passed into various functions.</value>
        [Newtonsoft.Json.JsonProperty("fileIds")]
        public List<string> FileIds { get; set; }
    }
}
