/*
 * Exposes a channel group, its channels and their values from element dictionaries that the file
 * helper returns. ChannelGroup shows the group's properties without the keys in _filterGroup and
 * builds a new ChannelCollection on each GetChannels call. ChannelCollection fetches the group's
 * channel elements by the group id on first access, choosing one of two helper queries from the
 * server's CalculateChannelLength flag. It wraps each element in a OneChannel. OneChannel fixes
 * its TDMS type and length once in its constructor and reads values through the helper by channel
 * id.
 */
using NationalInstruments.TDMReader.DataNavigatorServiceHttpApi;
using Ods;
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Skyline.TDMReader.TdmInterface;
using NationalInstruments.Tdms;

namespace NationalInstruments.Skyline.TDMReader
{
    public partial class TdmsFileDataFinderServer
    {
        private class ChannelGroup : TdmObjectWithProperties, ITdmChannelGroup
        {
            private readonly TdmsFileDataFinderServer _server;
            private Dictionary<string, Tuple<object, DataTypeEnum>> _element;

            /// <summary>
            /// The base receives a PropertyCollection whose delegate returns this same dictionary,
            /// so properties and Name come from one element; id, version and test are hidden.
            /// </summary>
            public ChannelGroup(TdmsFileDataFinderServer server, Dictionary<string, Tuple<object, DataTypeEnum>> element)
                : base ( new PropertyCollection(() => { return element; }, _filterGroup))
            {
                _server = server;
                this._element = element;
                                // Requires a "name" entry holding a string: a missing key throws
                                // KeyNotFoundException and a non-string value throws
                                // InvalidCastException.
                                Name = (string)(this._element["name"].Item1);
            }

            /// <summary>
            /// Builds and populates a whole new collection just to look up one name; returns null
            /// when no channel matches.
            /// </summary>
            public ITdmChannel GetChannel(string name)
            {
                return GetChannels()[name];
            }

            /// <summary>
            /// Each call creates a new collection, so its first access queries the file helper
            /// again; keep the returned collection for repeated lookups.
            /// </summary>
            public ITdmChannelCollection GetChannels()
            {
                return new ChannelCollection(_server, _element);
            }
        }

        private class ChannelCollection : IReadOnlyList<ITdmChannel>, ITdmChannelCollection
        {
            private readonly TdmsFileDataFinderServer _server;
            private Dictionary<string, Tuple<object, DataTypeEnum>> _element;

            public ChannelCollection(TdmsFileDataFinderServer server, Dictionary<string, Tuple<object, DataTypeEnum>> element)
            {
                this._server = server;
                this._element = element;
            }

            private List<ITdmChannel> _list;

            private void Populate()
            {
                if (_list != null)
                    return;
                _list = new List<ITdmChannel>();
                Dictionary<string, Tuple<object, DataTypeEnum>>[] channels;
                // The query is picked per population; either way OneChannel takes its length only
                // from an ni_bulk_length entry, otherwise DataCount is -1.
                if (_server.CalculateChannelLength)
                {
                    // GetId reads the group's "id" entry, so the group element must carry one.
                    channels = _server._fileHelper.GetChannelsOfGroupWithLength(GetId(_element));
                }
                else
                {
                    channels = _server._fileHelper.GetChannelsOfGroup(GetId(_element));
                };
                foreach (var element in channels)
                {
                    _list.Add(new OneChannel(_server, element));
                }
            }

            public int Count
            {
                get
                {
                    Populate();
                    return _list.Count;
                }
            }

            public ITdmChannel this[int index]
            {
                get
                {
                    Populate();
                    return _list[index];
                }
            }

            /// <summary>
            /// Ordinal, case-sensitive comparison; "Temp" does not match "temp".
            /// </summary>
            public bool Contains(string name)
            {
                Populate();
                return this.Where(x => string.Equals(name, x.Name, StringComparison.Ordinal)).Any();
            }

            public IEnumerator<ITdmChannel> GetEnumerator()
            {
                Populate();
                return _list.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                Populate();
                return _list.GetEnumerator();
            }

            public ITdmChannel this[string name] {
                get
                {
                    Populate();
                    // Same search as Contains, returning the first match or null.
                    return this.Where(x => string.Equals(name, x.Name, StringComparison.Ordinal)).FirstOrDefault();
                }
            } 
        }

        /// <summary>
        /// Type, length and id are read once in the constructor, while Name and Description build a
        /// new PropertyCollection on every access.
        /// </summary>
        private class OneChannel : ITdmChannel
        {
            private readonly TdmsFileDataFinderServer _server;
            private readonly Dictionary<string, Tuple<object, DataTypeEnum>> _channel;
            private TdmsDataType _dataType;
            private long _length;
            private long _id;
            /// <summary>
            /// DataCount reports -1 when the channel element has no ni_bulk_length entry.
            /// </summary>
            private const long UnknownSize = -1;

            public TdmsDataType TdmsDataType { get { return _dataType; } }
            public long DataCount { get { return _length; } }
            /// <summary>
            /// GetProperty returns null when the key is absent, so a channel without "description"
            /// throws NullReferenceException here instead of returning null.
            /// </summary>
            public string Description { get { return (string)GetProperty("description").GetValue(); } }
            public string Name { get { return (string)GetProperty("name").GetValue(); } }
            public ITdmObjectWithProperties Parent { get { return null; } }

            [System.Diagnostics.CodeAnalysis.SuppressMessage("Globalization", "CA1305:Specify IFormatProvider",
                        Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
            public OneChannel(TdmsFileDataFinderServer server, Dictionary<string, Tuple<object, DataTypeEnum>> channel)
            {
                this._server = server;
                this._channel = channel;
                // Every later value read passes this id to the file helper; the datatype below
                // goes through Convert.ToInt32 and a cast, and unmapped values fall back to
                // DoubleFloat.
                _id = GetId(channel);
                // odsType
                _dataType = MapOdsTypeToTdms((DataTypeEnum)Convert.ToInt32((channel["datatype"].Item1)));
                // special case for timestamp because ods doesn't have a "time" type
                if (_dataType == TdmsDataType.DoubleFloat)
                {
                    // A double channel becomes TimeStamp only when displaytype is exactly the
                    // string "Time"; a missing key or non-string value keeps DoubleFloat, and
                    // since unmapped ODS types also yield DoubleFloat, they too become TimeStamp
                    // with that display type.
                    Tuple<object, DataTypeEnum> displayTypeTuple;
                    if (channel.TryGetValue("displaytype", out displayTypeTuple))
                    {
                        if (string.Equals(displayTypeTuple.Item1 as string, "Time", StringComparison.Ordinal))
                        {
                            _dataType = TdmsDataType.TimeStamp;
                        }
                    }
                }

                // length
                _length = UnknownSize;
                Tuple<object, DataTypeEnum> sizeTuple;

                // Convert.ToInt64 accepts numeric or numeric-string values, so both 1000 and
                // "1000" give a length of 1000.
                if (channel.TryGetValue("ni_bulk_length", out sizeTuple))
                {
                    _length = Convert.ToInt64(sizeTuple.Item1);
                }
            }

            public TData[] GetData<TData>(int index, int count)
            {
                // index and count are cast to ulong, so they must be non-negative; -1 would become
                // 18446744073709551615.
                var values = _server._fileHelper.ChannelGetValues(_id, (ulong)index, (ulong)count);
                if (typeof(TData) == typeof(double))
                {
                    return (TData[])values;
                }
                else if (typeof(TData) == typeof(int))
                {
                    return (TData[])values;
                }
                // None of the branches converts elements; the array's runtime type must be
                // castable to TData[], otherwise InvalidCastException is thrown.
                return (TData[])values;
            }

            public Array GetData(int index, int count)
            {
                return (Array)_server._fileHelper.ChannelGetValues(_id, (ulong)index, (ulong)count);
            }

            public TData[] GetData<TData>()
            {
                // Reads from index 0 with count int.MaxValue (2147483647), the largest count the
                // int overload can pass.
                return GetData<TData>(0, int.MaxValue);
            }

            public Array GetData()
            {
                return GetData(0, int.MaxValue);
            }

            public ITdmPropertyCollection GetProperties()
            {
                // A new collection on each call; it copies _channel on first use and hides id,
                // version, measurement and unit.
                return new PropertyCollection(() => { return _channel;  }, _filterChannel);
            }

            public ITdmProperty GetProperty(string name)
            {
                return GetProperties()[name];
            }
        }
    }
}
