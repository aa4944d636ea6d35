// Stand-in for the NI TDMS .NET library: TdmsFile (open for reading, or buffer groups/channels/data and
// append them as one new segment on Dispose) and TdmsChannelGroup.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NationalInstruments.Tdms
{
    public sealed class TdmsFile : IDisposable
    {
        private readonly List<TdmsChannelGroup> _groups = new List<TdmsChannelGroup>();
        private readonly Dictionary<string, TdmsChannelGroup> _groupsByName = new Dictionary<string, TdmsChannelGroup>(StringComparer.Ordinal);
        private readonly TdmsReader _reader;   // read access
        private FileStream _output;            // write access
        private bool _disposed;

        /// <summary>
        /// Read access reads all segment metadata now; channel data is read on demand. Write access opens
        /// or creates the file (never truncates) and appends everything added when disposed.
        /// </summary>
        public TdmsFile(string path, TdmsFileOptions options)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            if (options == null) throw new ArgumentNullException(nameof(options));
            if (options.Access == TdmsFileAccess.Write)
            {
                _output = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read);
                return;
            }
            _reader = new TdmsReader(path);
            try
            {
                _reader.Load(this);
            }
            catch
            {
                _reader.Dispose();
                throw;
            }
        }

        internal PropertyBag RootProperties { get; } = new PropertyBag();

        /// <summary>The file's "name" property, "" if absent.</summary>
        public string Name => RootProperties.Text("name");

        /// <summary>The file's "description" property, "" if absent.</summary>
        public string Description => RootProperties.Text("description");

        public TdmsPropertyCollection GetProperties() => RootProperties.ToCollection();

        /// <summary>The group with this name, or null.</summary>
        public TdmsChannelGroup GetChannelGroup(string name)
        {
            return name != null && _groupsByName.TryGetValue(name, out TdmsChannelGroup group) ? group : null;
        }

        public TdmsChannelGroupCollection GetChannelGroups() => new TdmsChannelGroupCollection(_groups.ToArray());

        /// <summary>Adds a group to a file opened for writing (or returns the one already added with that name).</summary>
        public TdmsChannelGroup AddChannelGroup(string name)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (_output == null) throw new InvalidOperationException("The TDMS file is not open for writing.");
            return GetOrAddGroup(name);
        }

        internal TdmsChannelGroup GetOrAddGroup(string name)
        {
            if (!_groupsByName.TryGetValue(name, out TdmsChannelGroup group))
            {
                group = new TdmsChannelGroup(name);
                _groupsByName[name] = group;
                _groups.Add(group);
            }
            return group;
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            if (_reader != null)
            {
                _reader.Dispose();
                return;
            }
            try
            {
                WriteSegment(_output);
            }
            finally
            {
                _output.Dispose();
                _output = null;
            }
        }

        /// <summary>
        /// Appends one segment (ToC MetaData|NewObjList|RawData, version 4713) holding the root, every group
        /// and channel with its properties, a raw data index per channel (full, also for 0 values, so the
        /// type survives) and the channels' data one after another.
        /// </summary>
        private void WriteSegment(FileStream output)
        {
            var meta = new MemoryStream();
            var raw = new MemoryStream();
            var w = new BinaryWriter(meta, ValueCodec.Utf8);
            int objects = 1 + _groups.Count;
            foreach (TdmsChannelGroup group in _groups) objects += group.ChannelList.Count;
            w.Write((uint)objects);
            WriteObject(w, "/", RootProperties);
            foreach (TdmsChannelGroup group in _groups)
            {
                string groupPath = TdmsPath.Quote(group.Name);
                WriteObject(w, groupPath, group.Properties);
                foreach (TdmsChannel channel in group.ChannelList)
                {
                    ValueCodec.WriteString(w, groupPath + TdmsPath.Quote(channel.Name));
                    byte[] data = channel.EncodeData();
                    TdmsDataType type = channel.TdmsDataType;
                    if (type == TdmsDataType.Void)
                    {
                        w.Write(uint.MaxValue);
                    }
                    else
                    {
                        w.Write(type == TdmsDataType.String ? 28u : 20u);
                        w.Write((uint)type);
                        w.Write(1u);
                        w.Write((ulong)channel.DataCount);
                        if (type == TdmsDataType.String) w.Write((ulong)data.Length);
                    }
                    WriteProperties(w, channel.Properties);
                    raw.Write(data, 0, data.Length);
                }
            }
            w.Flush();

            var lead = new BinaryWriter(output, Encoding.ASCII, true);
            output.Seek(0, SeekOrigin.End);
            lead.Write(Encoding.ASCII.GetBytes("TDSm"));
            lead.Write((uint)((1 << 1) | (1 << 2) | (1 << 3)));
            lead.Write(4713u);
            lead.Write((ulong)(meta.Length + raw.Length));
            lead.Write((ulong)meta.Length);
            lead.Flush();
            meta.WriteTo(output);
            raw.WriteTo(output);
            output.Flush();
        }

        private static void WriteObject(BinaryWriter w, string path, PropertyBag properties)
        {
            ValueCodec.WriteString(w, path);
            w.Write(uint.MaxValue); // no raw data
            WriteProperties(w, properties);
        }

        private static void WriteProperties(BinaryWriter w, PropertyBag properties)
        {
            w.Write((uint)properties.Items.Count);
            foreach (TdmsProperty property in properties.Items)
            {
                ValueCodec.WriteString(w, property.Name);
                w.Write((uint)property.TdmsDataType);
                ValueCodec.Write(w, (TdmsDataType)property.TdmsDataType, property.GetValue());
            }
        }
    }

    public sealed class TdmsChannelGroup : ITdmsContainerObject
    {
        private readonly Dictionary<string, TdmsChannel> _byName = new Dictionary<string, TdmsChannel>(StringComparer.Ordinal);

        internal TdmsChannelGroup(string name)
        {
            Name = name;
        }

        internal PropertyBag Properties { get; } = new PropertyBag();

        internal List<TdmsChannel> ChannelList { get; } = new List<TdmsChannel>();

        public string Name { get; }

        /// <summary>The "description" property, "" if absent.</summary>
        public string Description => Properties.Text("description");

        public TdmsPropertyCollection GetProperties() => Properties.ToCollection();

        /// <summary>Adds or replaces a property; String accepts any value (null gives "").</summary>
        public void AddProperty(string name, TdmsPropertyDataType dataType, object value) => Properties.Add(name, dataType, value);

        /// <summary>The channel with this name, or null.</summary>
        public TdmsChannel GetChannel(string name)
        {
            return name != null && _byName.TryGetValue(name, out TdmsChannel channel) ? channel : null;
        }

        public TdmsChannelCollection GetChannels() => new TdmsChannelCollection(ChannelList.ToArray());

        /// <summary>Adds a channel created with new TdmsChannel(name, type) to this group.</summary>
        public void AddChannel(TdmsChannel channel)
        {
            if (channel == null) throw new ArgumentNullException(nameof(channel));
            if (_byName.ContainsKey(channel.Name)) throw new ArgumentException($"The group already has a channel named \"{channel.Name}\".", nameof(channel));
            _byName[channel.Name] = channel;
            ChannelList.Add(channel);
        }

        internal TdmsChannel GetOrAddChannel(string name, TdmsReader reader)
        {
            TdmsChannel channel = GetChannel(name);
            if (channel == null) AddChannel(channel = new TdmsChannel(name, reader));
            return channel;
        }
    }
}
