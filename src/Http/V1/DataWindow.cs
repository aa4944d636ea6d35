namespace NationalInstruments.Skyline.TDMReader.Http.V1;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.ComponentModel;

using Newtonsoft.Json;

/// <summary>
/// Data window settings
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("niwsamqp-openapi-generator", "2.1.4")]
public class DataWindow
{

    /// <summary>
    /// Decimation rate for the x-axis/time/primary dimension.
    /// </summary>
    /// <value>Decimation rate for the x-axis/time/primary dimension.</value>
    [JsonProperty(PropertyName = "decimatex")]
    public int? Decimatex { get; set; }

    /// <summary>
    /// Decimation rate for the y-axis
    /// </summary>
    /// <value>Decimation rate for the y-axis</value>
    [JsonProperty(PropertyName = "decimatey")]
    public int? Decimatey { get; set; }

    /// <summary>
    /// Minimum x-axis (time) value to return
    /// </summary>
    /// <value>Minimum x-axis (time) value to return</value>
    [JsonProperty(PropertyName = "xmin")]
    public double? Xmin { get; set; }

    /// <summary>
    /// Maximum x-axis (time) value to return
    /// </summary>
    /// <value>Maximum x-axis (time) value to return</value>
    [JsonProperty(PropertyName = "xmax")]
    public double? Xmax { get; set; }

    /// <summary>
    /// Minimum Y value to return
    /// </summary>
    /// <value>Minimum Y value to return</value>
    [JsonProperty(PropertyName = "ymin")]
    public double? Ymin { get; set; }

    /// <summary>
    /// Maximum Y value to return
    /// </summary>
    /// <value>Maximum Y value to return</value>
    [JsonProperty(PropertyName = "ymax")]
    public double? Ymax { get; set; }

    /// <summary>
    /// If the x-axis values are log scale
    /// </summary>
    /// <value>If the x-axis values are log scale</value>
    [DefaultValue(false)]
    [JsonProperty(PropertyName = "xlog", DefaultValueHandling = DefaultValueHandling.Populate)]
    public bool Xlog { get; set; }

    /// <summary>
    /// If the y-axis values are log scale
    /// </summary>
    /// <value>If the y-axis values are log scale</value>
    [DefaultValue(false)]
    [JsonProperty(PropertyName = "ylog", DefaultValueHandling = DefaultValueHandling.Populate)]
    public bool Ylog { get; set; }

    /// <summary>
    /// Indicates if the connection should be displayed (for client-side rendering).
    /// </summary>
    /// <value>Indicates if the connection should be displayed (for client-side rendering).</value>
    [DefaultValue(true)]
    [JsonProperty(PropertyName = "showLines", DefaultValueHandling = DefaultValueHandling.Populate)]
    public bool ShowLines { get; set; }

    /// <summary>
    /// Indicates if points should be displayed (for client-side rendering).
    /// </summary>
    /// <value>Indicates if points should be displayed (for client-side rendering).</value>
    [DefaultValue(false)]
    [JsonProperty(PropertyName = "showPoints", DefaultValueHandling = DefaultValueHandling.Populate)]
    public bool ShowPoints { get; set; }

    /// <summary>
    /// A filter condition to determine which values are returned.
    /// </summary>
    /// <value>A filter condition to determine which values are returned.</value>
    [JsonProperty(PropertyName = "filter")]
    public string Filter { get; set; }

    /// <summary>
    /// Provides channel substitution for the filter condition.
    /// </summary>
    /// <value>Provides channel substitution for the filter condition.</value>
    [JsonProperty(PropertyName = "filterChannels")]
    public List<OneChannelSpecifier> FilterChannels { get; set; }

    /// <summary>
    /// A string pattern to look for in waveform properties. If the string is found, that
    /// waveform will be returned. No attempts at numeric valuation will be made. I.e.
    /// 'PretriggerSamples = 300' will look for the exact substring
    /// 'PretriggerSamples = 300' within a waveform properties.  If the substring is found,
    /// the waveform will be returned.
    /// </summary>
    /// <value>A string pattern to look for in waveform properties. If the string is found, that waveform will be returned. No attempts at numeric valuation will be made. I.e. 'PretriggerSamples = 300' will look for the exact substring 'PretriggerSamples = 300' within a waveform properties.  If the substring is found, the waveform will be returned.</value>
    [JsonProperty(PropertyName = "function")]
    public string Function { get; set; }

    /// <summary>
    /// Provides object names for use in a filter query. The resulting value of the filter
    /// condition (xy channel or property value) will provided to the query. The properties
    /// property of an object can be queried by using 'object-name:property-name' - such as
    /// 'OfflineProp of xy channel defined by filter condition:Channel1\Volts
    /// PV1'.**outputObjectNames** has been replaced by [from] in read and write queries.
    /// </summary>
    /// <value>Provides object names for use in a filter query. The resulting value of the filter condition (xy channel or property value) will provided to the query. The properties property of an object can be queried by using 'object-name:property-name' - such as 'OfflineProp of xy channel defined by filter condition:Channel1\\Volts PV1'.**outputObjectNames** has been replaced by [from] in read and write queries.</value>
    [JsonProperty(PropertyName = "outputObjectNames")]
    public List<string> OutputObjectNames { get; set; }

    /// <summary>
    /// Optional test string value to match on a string channel to determine the Xmin value.
    /// </summary>
    /// <value>Optional test string value to match on a string channel to determine the Xmin value.</value>
    [JsonProperty(PropertyName = "xminStringData")]
    public string XminStringData { get; set; }

    /// <summary>
    /// Optional test string value to match on a string channel to determine the Xmax value.
    /// </summary>
    /// <value>Optional test string value to match on a string channel to determine the Xmax value.</value>
    [JsonProperty(PropertyName = "xmaxStringData")]
    public string XmaxStringData { get; set; }

    /// <summary>
    /// A sort condition to determine which values are sorted.
    /// </summary>
    /// <value>A sort condition to determine which values are sorted.</value>
    [JsonProperty(PropertyName = "sort")]
    public string Sort { get; set; }

    /// <summary>
    /// ChannelSpecification : if defined returned channels are sorted according received
    /// ChannelSpecification
    /// </summary>
    [JsonProperty(PropertyName = "sortChannels")]
    public List<OneChannelSpecifier> SortChannels { get; set; }

    /// <summary>
    /// Use separate calls per waveform.
    /// </summary>
    /// <value>Use separate calls per waveform.</value>
    [DefaultValue(false)]
    [JsonProperty(PropertyName = "useWaveformProperties", DefaultValueHandling = DefaultValueHandling.Populate)]
    public bool UseWaveformProperties { get; set; }

    /// <summary>
    /// A string expression defining the grouping to be applied to the returned xy channels.
    /// Grouping will be applied after filtering and sorting, and grouping can be done only
    /// in combination with channels properties.
    /// </summary>
    [JsonProperty(PropertyName = "groupBy")]
    public string GroupBy { get; set; }

    /// <summary>
    /// The stride is used to define which channels are counting to a group. E.g., if a
    /// stride == 3 is defined, channel-name:'PV1', attributes: 'channel index':=0 are
    /// counted to group0, channel-name:'PV1', attributes: 'channel index':=1 are counted to
    /// group1, channel-name:'PV1', attributes: 'channel index':=2 are counted to group2,
    /// channel-name:'PV1', attributes: 'channel index':=3 are again counted to group0, etc.
    /// </summary>
    [JsonProperty(PropertyName = "groupStride")]
    public int? GroupStride { get; set; }

    /// <summary>
    /// Gets or Sets
    ///
    /// A list of ChannelSpecifications which should be handled as group criteria
    ///
    /// </summary>
    [JsonProperty(PropertyName = "groupChannels")]
    public List<OneChannelSpecifier> GroupChannels { get; set; }

    /// <summary>
    /// Sets the maximum number of groups which should be returned.
    /// </summary>
    [JsonProperty(PropertyName = "maxGroupsToReturn")]
    public int? MaxGroupsToReturn { get; set; }

    /// <summary>
    /// Sets the start index of the groupItems ring buffer or the return values.
    /// </summary>
    [JsonProperty(PropertyName = "groupItemIndexStart")]
    public int? GroupItemIndexStart { get; set; }

    /// <summary>
    /// Sets how many groupItems should be returned in the group.
    /// </summary>
    [JsonProperty(PropertyName = "groupItemMaxCount")]
    public int? GroupItemMaxCount { get; set; }

    /// <summary>
    /// Determines if the calculation of the number of items in the x value should be ignored
    /// or not.
    ///
    /// In standard case the number of items in the x value of a matrix is the largest no of
    /// the y items. With this property the calculation of the number of items in the x value
    /// could be deactivated.
    ///
    /// </summary>
    [JsonProperty(PropertyName = "ignoreXForDecimation")]
    public bool? IgnoreXForDecimation { get; set; }

}
