/*
 * JSON settings for one set of channels: value ranges, decimation, log axes, display flags,
 * filtering, sorting and grouping. Newtonsoft maps each property to the key named in its
 * attribute. Nullable members stay null when the key is absent, and plain bool members default to
 * false.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.TDMReader.TDMReaderMessages
{
    /// <summary>
    /// Window, decimation, filter, sort and grouping settings for one set of channels.
    /// DataWindowForTesting derives from this class.
    /// </summary>
    public class DataWindow
    {
        /// <summary>
        /// Null when the request omits the key, so unset stays distinct from zero.
        /// </summary>
        [JsonProperty("decimatex")]
        public int? Decimatex { get; set; }

        [JsonProperty("decimatey")]
        public int? Decimatey { get; set; }

        /// <summary>
        /// Nullable, so an absent bound stays null instead of becoming 0.
        /// </summary>
        [JsonProperty("xmin")]
        public double? Xmin { get; set; }

        [JsonProperty("xmax")]
        public double? Xmax { get; set; }

        [JsonProperty("ymin")]
        public double? Ymin { get; set; }

        [JsonProperty("ymax")]
        public double? Ymax { get; set; }

        /// <summary>
        /// A plain bool, so an absent key reads as false.
        /// </summary>
        [JsonProperty("xlog")]
        public bool Xlog { get; set; }

        [JsonProperty("ylog")]
        public bool Ylog { get; set; }

        [JsonProperty("showLines")]
        public bool ShowLines { get; set; }

        [JsonProperty("showPoints")]
        public bool ShowPoints { get; set; }

        [JsonProperty("filter")]
        public string Filter { get; set; }

        /// <summary>
        /// Each channel used by the filter is named by file, group and channel.
        /// </summary>
        [JsonProperty("filterChannels")]
        public List<OneChannelSpecifier> FilterChannels { get; set; }

        [JsonProperty("function")]
        public string Function { get; set; }

        [JsonProperty("outputObjectNames")]
        public List<string> OutputObjectNames { get; set; }

        /// <summary>
        /// String forms of the x bounds, held apart from the numeric Xmin and Xmax.
        /// </summary>
        [JsonProperty("xminStringData")]
        public string XminStringData { get; set; }

        [JsonProperty("xmaxStringData")]
        public string XmaxStringData { get; set; }

        [JsonProperty("sort")]
        public string Sort { get; set; }

        [JsonProperty("sortChannels")]
        public List<OneChannelSpecifier> SortChannels { get; set; }

        [JsonProperty("useWaveformProperties")]
        public bool? UseWaveformProperties { get; set; }

        [JsonProperty("groupBy")]
        public string GroupBy { get; set; }

        [JsonProperty("groupStride")]
        public int? GroupStride { get; set; }

        /// <summary>
        /// Channels used for grouping, named the same way as the filter and sort channels.
        /// </summary>
        [JsonProperty("groupChannels")]
        public List<OneChannelSpecifier> GroupChannels { get; set; }

        [JsonProperty("maxGroupsToReturn")]
        public int? MaxGroupsToReturn { get; set; }

        [JsonProperty("groupItemIndexStart")]
        public int? GroupItemIndexStart { get; set; }

        [JsonProperty("groupItemMaxCount")]
        public int? GroupItemMaxCount { get; set; }

        /// <summary>
        /// The C# name spells Xfor in lower case, while the JSON key stays ignoreXForDecimation.
        /// </summary>
        [JsonProperty("ignoreXForDecimation")]
        public bool? IgnoreXforDecimation { get; set; }
    }
}
