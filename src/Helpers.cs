/*
 * Converts the HTTP v1 request models into the internal TDMReader message types. ToXYChannels
 * calls ToDataWindow and ToOneChannelSpecifier for its nested members. Null inputs map to null.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using NationalInstruments.Skyline.TDMReader.TDMReaderMessages;

namespace NationalInstruments.Skyline.TDMReader
{
    class Helpers
    {
        /// <summary>
        /// Missing boolean flags become false, and missing X or Y bounds become double.MaxValue or
        /// double.MinValue, which leaves the window unbounded. A null channel list stays null,
        /// while each element of a list is mapped through ToOneChannelSpecifier.
        /// </summary>
        public static DataWindow ToDataWindow(Http.V1.DataWindow dataWindow)
        {
            if (dataWindow == null)
            {
                return null;
            }
            return new DataWindow
            {
                Decimatex = dataWindow?.Decimatex,
                Decimatey = dataWindow?.Decimatey,
                Filter = dataWindow?.Filter,
                FilterChannels = dataWindow?.FilterChannels?.Select((oneChannelSpecifier) =>
                    Helpers.ToOneChannelSpecifier(oneChannelSpecifier))?.ToList(),
                Function = dataWindow?.Function,
                OutputObjectNames = dataWindow?.OutputObjectNames,
                ShowLines = dataWindow?.ShowLines ?? false,
                ShowPoints = dataWindow?.ShowPoints ?? false,
                Xlog = dataWindow?.Xlog ?? false,
                Ylog = dataWindow?.Ylog ?? false,
                Xmax = dataWindow?.Xmax ?? double.MaxValue,
                Ymax = dataWindow?.Ymax ?? double.MaxValue,
                Xmin = dataWindow?.Xmin ?? double.MinValue,
                Ymin = dataWindow?.Ymin ?? double.MinValue,
                XmaxStringData = dataWindow?.XmaxStringData,
                XminStringData = dataWindow?.XminStringData,
                Sort = dataWindow?.Sort,
                SortChannels = dataWindow?.SortChannels?.Select((oneChannelSpecifier) =>
                    Helpers.ToOneChannelSpecifier(oneChannelSpecifier))?.ToList(),
                UseWaveformProperties = dataWindow?.UseWaveformProperties,
                GroupBy = dataWindow?.GroupBy,
                GroupStride = dataWindow.GroupStride,
                GroupChannels = dataWindow?.GroupChannels?.Select((oneChannelSpecifier) =>
                    Helpers.ToOneChannelSpecifier(oneChannelSpecifier))?.ToList(),
                MaxGroupsToReturn = dataWindow?.MaxGroupsToReturn,
                GroupItemIndexStart = dataWindow?.GroupItemIndexStart,
                GroupItemMaxCount = dataWindow?.GroupItemMaxCount,
                IgnoreXforDecimation = dataWindow?.IgnoreXForDecimation,
            };
        }

        /// <summary>
        /// Copies only the file id, group name and channel name, and returns null for a null input.
        /// </summary>
        public static OneChannelSpecifier ToOneChannelSpecifier(Http.V1.OneChannelSpecifier oneChannelSpecifier)
        {
            if (oneChannelSpecifier == null)
            {
                return null;
            }
            return new OneChannelSpecifier
            {
                FileId = oneChannelSpecifier.FileId,
                GroupName = oneChannelSpecifier.GroupName,
                ChannelName = oneChannelSpecifier.ChannelName
            };
        }
        /// <summary>
        /// YChannels is used without a null check, so a request reaching this point needs a
        /// non-null Y channel list. A missing X channel maps to a null Xchannel.
        /// </summary>
        public static XYChannels ToXYChannels(Http.V1.ChannelSpecificationsXyChannels channelSpecificationsXyChannels)
        {
            if (channelSpecificationsXyChannels == null)
            {
                return null;
            }
            return new XYChannels
            {
                DataWindow = Helpers.ToDataWindow(channelSpecificationsXyChannels.DataWindow),
                Xchannel = Helpers.ToOneChannelSpecifier(channelSpecificationsXyChannels.XChannel),
                Ychannels = channelSpecificationsXyChannels.YChannels.Select((oneChannelSpecifier) =>
                    Helpers.ToOneChannelSpecifier(oneChannelSpecifier)).ToList()
            };
        }
    }
}
