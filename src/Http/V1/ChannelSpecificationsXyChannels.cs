namespace NationalInstruments.Skyline.TDMReader.Http.V1;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

/// <summary>
/// A single set of xy channels. For 'read' requests, each set must have a single x-axis
/// channel (and 1 or more y-axis channels).
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("niwsamqp-openapi-generator", "2.1.4")]
public class ChannelSpecificationsXyChannels
{

    /// <summary>
    /// Gets or Sets XChannel
    /// </summary>
    [JsonProperty(PropertyName = "xChannel")]
    public OneChannelSpecifier XChannel { get; set; }

    /// <summary>
    /// Gets or Sets YChannels
    /// </summary>
    [JsonProperty(PropertyName = "yChannels", Required = Newtonsoft.Json.Required.Always)]
    public List<OneChannelSpecifier> YChannels { get; set; }

    /// <summary>
    /// Gets or Sets DataWindow
    /// </summary>
    [JsonProperty(PropertyName = "dataWindow")]
    public DataWindow DataWindow { get; set; }

}
