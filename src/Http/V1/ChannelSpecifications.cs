namespace NationalInstruments.Skyline.TDMReader.Http.V1;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

/// <summary>
/// Specifies which channels to perform a channel query on. Range channels are not supported
/// at this time.
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("niwsamqp-openapi-generator", "2.1.4")]
public class ChannelSpecifications
{

    /// <summary>
    /// Gets or Sets XyChannels
    ///
    /// For reading rectangular data sets, each object represents a set of xy channels to
    /// include in the query, with optional data window information to apply to the
    /// channel set.
    ///
    /// </summary>
    [JsonProperty(PropertyName = "xyChannels", Required = Newtonsoft.Json.Required.Always)]
    public List<ChannelSpecificationsXyChannels> XyChannels { get; set; }

}
