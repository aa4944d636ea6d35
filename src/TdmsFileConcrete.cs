/*
 * Presents a TDMS file through the TDM reader's data-model interfaces, as a tree of file, channel
 * groups and channels. Each level wraps the matching library object and builds its child wrappers
 * anew when asked, so nothing is cached between calls. Properties and untyped channel data go
 * through ToUsiTime on every read, which turns library timestamps into tUsiTime values and passes
 * all other values through unchanged. Disposing the file wrapper releases the library file, while
 * each Channel wrapper has its own Dispose for its channel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using NationalInstruments.Skyline.TDMReader.TdmInterface;
using NationalInstruments.Skyline.TDMReader.USI;
using NationalInstruments.Tdms;
using ITdmChannel = NationalInstruments.Skyline.TDMReader.TdmInterface.ITdmChannel;
using ITdmChannelCollection = NationalInstruments.Skyline.TDMReader.TdmInterface.ITdmChannelCollection;
using ITdmChannelGroup = NationalInstruments.Skyline.TDMReader.TdmInterface.ITdmChannelGroup;
using ITdmChannelGroupCollection = NationalInstruments.Skyline.TDMReader.TdmInterface.ITdmChannelGroupCollection;
using ITdmObject = NationalInstruments.Skyline.TDMReader.TdmInterface.ITdmObject;
using ITdmObjectWithProperties = NationalInstruments.Skyline.TDMReader.TdmInterface.ITdmObjectWithProperties;
using ITdmPropertyCollection = NationalInstruments.Skyline.TDMReader.TdmInterface.ITdmPropertyCollection;
using ITdmProperty = NationalInstruments.Skyline.TDMReader.TdmInterface.ITdmProperty;
using ITdmsContainerObject = NationalInstruments.Tdms.ITdmsContainerObject;
using TdmDataModel = NationalInstruments.Skyline.TDMReader.TdmInterface.TdmDataModel;
using TdmObjectWithProperties = NationalInstruments.Skyline.TDMReader.TdmInterface.TdmObjectWithProperties;
using TdmProperty = NationalInstruments.Skyline.TDMReader.TdmInterface.TdmProperty;

namespace NationalInstruments.Skyline.TDMReader
{
    public class TdmsFileConcrete : TdmDataModel, ITdmDataModel, IDisposable
    {
        private TdmsFile _file;
        private bool _disposed;

        public string CachingHash => string.Empty;

        /// <summary>
        /// The base constructor runs before the body, so the file's properties are wrapped before
        /// _file is set, and a null file fails right there.
        /// </summary>
        public TdmsFileConcrete(TdmsFile file) : base(new PropertyCollection(file.GetProperties()))
        {
            _file = file;
            Name = _file.Name;
            Description = _file.Description;
        }

        public ITdmChannelGroup GetChannelGroup(string name)
        {
            // Builds a new wrapper on every call, so two calls with the same name return distinct
            // objects. Equality between them is by reference only. An unknown name gives null.
            var group = _file.GetChannelGroup(name);
            return group == null ? null : new ChannelGroup(group);
        }

        [SuppressMessage("Design", "CA1024:Use properties where appropriate", Justification = "Legacy API")]
        public ITdmChannelGroupCollection GetChannelGroups()
        {
            // The list is filled from the file's groups at this moment, and each call yields a new
            // list of new group wrappers.
            return new ChannelGroupCollection(_file);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A second call stops at the _disposed check, so the library file is disposed at most
        /// once. The file is released and cleared only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _file?.Dispose();
                _file = null;
            }

            _disposed = true;
        }

        /// <summary>
        /// A TDMS timestamp counts UTC seconds since 1904; the processing code, like USI, counts
        /// local wall-clock seconds, so the offset of that instant is added. Other values pass.
        /// </summary>
        private static object ToUsiTime(object value)
        {
            if (!(value is PrecisionDateTime time))
            {
                return value;
            }

            var utc = new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(time.LabViewSeconds);
            // The offset is looked up for the timestamp's own instant, so daylight saving at that
            // date is used. The cast drops any part of a second. For example, a zone at UTC+2 on
            // that date gives 7200, and sec becomes LabViewSeconds + 7200.
            var offset = (long)TimeZoneInfo.Local.GetUtcOffset(utc).TotalSeconds;
            // The fraction is copied unchanged; only the whole seconds are shifted.
            return new tUsiTime { sec = time.LabViewSeconds + offset, fraction = time.LabViewFraction };
        }

        private class PropertyCollection : ITdmPropertyCollection
        {
            private readonly NationalInstruments.Tdms.TdmsPropertyCollection properties;

            public PropertyCollection(NationalInstruments.Tdms.TdmsPropertyCollection properties)
            {
                this.properties = properties;
            }

            public ITdmProperty this[string name]
            {
                // Enumerates and converts every property until a name matches. The match is
                // ordinal and case-sensitive, the first match wins on duplicate names, and no
                // match gives null.
                get { return this.Where(x => string.Equals(name, x.Name, StringComparison.Ordinal)).FirstOrDefault(); }
            }

            public ITdmProperty this[int index]
            {
                // The index range is that of the library collection. The wrapper converts its
                // value on each read rather than once here.
                get { return new Property(properties[index]); }
            }

            public int Count
            {
                get { return properties.Count; }
            }

            public bool Contains(string name)
            {
                return this.Any(x => string.Equals(name, x.Name, StringComparison.Ordinal));
            }

            public IEnumerator<ITdmProperty> GetEnumerator()
            {
                // Each enumeration reads every value again and builds fresh TdmProperty objects
                // holding the converted value, so the snapshot reflects the values at enumeration
                // time.
                return properties.Select(x => (ITdmProperty) new TdmProperty(x.Name, ToUsiTime(x.GetValue()), x.TdmsDataType)).GetEnumerator();
            }

            public string[] GetNames()
            {
                // Names come back in the library collection's order and include duplicates.
                return this.Select(x => x.Name).ToArray();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        private class Property : ITdmProperty
        {
            private readonly NationalInstruments.Tdms.TdmsProperty prop;

            public Property(NationalInstruments.Tdms.TdmsProperty prop)
            {
                this.prop = prop;
            }

            public TdmsPropertyDataType TdmsDataType => prop.TdmsDataType;

            public string Name => prop.Name;

            /// <summary>
            /// These wrappers carry no link back to their owner, so callers get null here for every
            /// property.
            /// </summary>
            public ITdmObjectWithProperties Parent => null;

            /// <summary>
            /// Every read calls the library again and converts again. A timestamp comes back as
            /// tUsiTime, not PrecisionDateTime.
            /// </summary>
            public object Value => ToUsiTime(prop.GetValue());

            public object GetValue()
            {
                return Value;
            }

            public TValue GetValue<TValue>()
            {
                // The cast applies to the converted value, so a timestamp property only casts to
                // tUsiTime or object. A mismatched type throws InvalidCastException.
                return (TValue) Value;
            }
        }

        private class ChannelGroupCollection : List<ITdmChannelGroup>, ITdmChannelGroupCollection
        {
            public ITdmChannelGroup this[string name]
            {
                // First group whose name matches ordinally, or null.
                get { return this.FirstOrDefault(x => string.Equals(name, x.Name, StringComparison.Ordinal)); }
            }

            public ChannelGroupCollection(TdmsFile tdms)
            {
                // Every item is cast to TdmsChannelGroup, so an item of another type throws
                // InvalidCastException while the collection is being built.
                foreach (ITdmsContainerObject x in tdms.GetChannelGroups())
                {
                    Add(new TdmsFileConcrete.ChannelGroup((TdmsChannelGroup) x));
                }
            }
        }

        private class ChannelGroup : TdmObjectWithProperties, ITdmChannelGroup
        {
            private TdmsChannelGroup _tdmsChannelGroup;

            public ChannelGroup(TdmsChannelGroup tdmsChannelGroup) : base(new PropertyCollection(tdmsChannelGroup.GetProperties()))
            {
                _tdmsChannelGroup = tdmsChannelGroup;
                Name = tdmsChannelGroup.Name;
                Description = tdmsChannelGroup.Description;
            }

            public ITdmChannel GetChannel(string name)
            {
                // An unknown name gives null, as with the name indexers.
                var channel = _tdmsChannelGroup.GetChannel(name);
                return channel == null ? null : new Channel(channel);
            }

            public ITdmChannelCollection GetChannels()
            {
                // Each call wraps the group's current channels in a new collection of new Channel
                // wrappers.
                return new ChannelCollection(_tdmsChannelGroup.GetChannels());
            }
        }

        private class ChannelCollection : List<ITdmChannel>, ITdmChannelCollection
        {
            public ChannelCollection(TdmsChannelCollection tdms)
            {
                foreach (ITdmsContainerObject x in tdms)
                {
                    // As with groups, the cast throws InvalidCastException for an item that is not
                    // a TdmsChannel.
                    Add(new TdmsFileConcrete.Channel((TdmsChannel) x));
                }
            }

            public bool Contains(string name)
            {
                // The name match is ordinal and case-sensitive, like the indexer below.
                return this.Where(x => string.Equals(name, x.Name, StringComparison.Ordinal)).Any();
            }

            public ITdmChannel this[string name]
            {
                get { return this.FirstOrDefault(x => string.Equals(name, x.Name, StringComparison.Ordinal)); }
            }
        }

        private class Channel : TdmObjectWithProperties, ITdmChannel
        {
            private TdmsChannel _channel;

            public Channel(TdmsChannel channel) : base(new PropertyCollection(channel.GetProperties()))
            {
                _channel = channel;
                Name = channel.Name;
                Description = channel.Description;
            }

            public TdmsDataType TdmsDataType
            {
                get { return _channel.TdmsDataType; }
            }

            public long DataCount
            {
                get { return _channel.DataCount; }
            }

            /// <summary>
            /// This releases the library channel held by this wrapper; disposing the file wrapper
            /// does not go through channel wrappers.
            /// </summary>
            public void Dispose()
            {
                _channel.Dispose();
            }

            public TData[] GetData<TData>(int index, int count)
            {
                // The typed overloads pass straight to the library and skip ToUsiTime, so typed
                // timestamp data keeps the library's own type.
                return _channel.GetData<TData>(index, count);
            }

            public TData[] GetData<TData>()
            {
                return _channel.GetData<TData>();
            }

            public Array GetData()
            {
                // The library returns boxed values in an object[]; timestamps are handed on as
                // tUsiTime, as USI gives them.
                return Array.ConvertAll((object[]) _channel.GetData(), ToUsiTime);
            }

            public Array GetData(int index, int count)
            {
                // Index and count go to the library unchanged, and the slice gets the same element
                // conversion as the full read.
                return Array.ConvertAll((object[]) _channel.GetData(index, count), ToUsiTime);
            }
        }
    }
}
