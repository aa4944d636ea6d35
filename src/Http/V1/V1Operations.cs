using System;
using System.ComponentModel.DataAnnotations;
using System.CodeDom.Compiler;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Skyline = NationalInstruments.Skyline.MessageLibrary;
#pragma warning disable 0109
namespace NationalInstruments.Skyline.TDMReader.Http.V1
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("niwsamqp-openapi-generator", "2.1.4")]
    public partial class V1Operations
    {

        public V1Operations()
        {
            Operations = new V1OperationsOperations
            {
                ReadData = new NationalInstruments.Skyline.SkylineUtilities.Http.Operation { Available = true, Version = 1 }
            };
        }

        [Newtonsoft.Json.JsonProperty("operations")]
        public V1OperationsOperations Operations { get; set; }
    }
}
