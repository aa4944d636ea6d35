namespace NationalInstruments.Skyline.TDMReader.Http.V1;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

/// <summary>
/// Use the file/information method to retrieve information about a data file.
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("niwsamqp-openapi-generator", "2.1.4")]
public class FileInformation
{

    /// <summary>
    /// The unique identifier of the file.
    /// </summary>
    [JsonProperty(PropertyName = "fileId")]
    public string FileId { get; set; }

    /// <summary>
    /// Gets or Sets Properties
    /// </summary>
    [JsonProperty(PropertyName = "properties")]
    public Properties Properties { get; set; }

    /// <summary>
    /// Gets or Sets Groups
    /// </summary>
    [JsonProperty(PropertyName = "groups")]
    public List<FileInformationGroups> Groups { get; set; }

}
