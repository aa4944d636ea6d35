/*
 * Rewrites a channel specifier so that it points at a local cache file, which stores the data
 * under a fixed group and channel name.
 */
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.TDMReader.TDMReaderMessages;

namespace NationalInstruments.Skyline.TDMReader
{
    class ChannelSpecifierInternal : OneChannelSpecifier
    {
        public const string CachedGroupName = "Group0";
        public const string CachedChannelName = "Channel0";
        public const string DataTypePropertyName = "CachedDataType";

        public string LocalCachePath { get; private set; }

        public ChannelSpecifierInternal(OneChannelSpecifier original, string localCachePath)
        {
            // Guards against OneChannelSpecifier gaining or losing public properties, so the three
            // assignments below stay in step with it.
            if (typeof(OneChannelSpecifier).GetProperties().Length != 3)
            {
                throw new SkylineException("Data structure changed");
            }
            this.GroupName = CachedGroupName;
            this.ChannelName = CachedChannelName;
            // FileId is set to the local cache path, so later lookups resolve to the cached file
            // rather than to the original file id.
            this.FileId = localCachePath;
            this.LocalCachePath = localCachePath;
        }
    }
}
