/*
 * Gives a read-only, filtered view of one element's properties. On first access it copies the
 * dictionary from the supplied delegate and removes every key in the filter set. Later accesses
 * use that copy, so the delegate runs at most once per instance. Properties are created on demand
 * as TdmProperty values, with the ODS type mapped to a TDMS property type. Lookups by name find
 * the position in GetNames and then read by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Skyline.TDMReader.TdmInterface;
using Ods;

namespace NationalInstruments.Skyline.TDMReader
{
    public partial class TdmsFileDataFinderServer
    {
        private class PropertyCollection : ITdmPropertyCollection, IReadOnlyList<ITdmProperty>
        {
            Dictionary<string, Tuple<object, DataTypeEnum>> _properties;
            /// <summary>
            /// For the server's root properties this delegate runs the server's Populate query, so
            /// the first access can hit the network.
            /// </summary>
            Func<Dictionary<string, Tuple<object, DataTypeEnum>>> _getElement;
            HashSet<string> _filter;

            public PropertyCollection(Func<Dictionary<string, Tuple<object, DataTypeEnum>>> getElement, HashSet<string> filter)
            {
                this._getElement = getElement;
                this._filter = filter;
            }

            private void Initialize()
            {
                if (_properties != null)
                {
                    return;
                }

                // Copying keeps the removals below from changing the source dictionary that
                // ChannelGroup or OneChannel still holds.
                _properties = new Dictionary<string, Tuple<object, DataTypeEnum>>(_getElement());

                // ToArray snapshots the keys first; removing from a dictionary while enumerating
                // its Keys would throw InvalidOperationException.
                foreach (var k in _properties.Keys.ToArray().Where(x => _filter.Contains(x)))
                {
                    _properties.Remove(k);
                }
            }

            private void GetNamesAndFilter()
            {
                Initialize();
            }

            /// <summary>
            /// Linear search followed by positional access, e.g. names ["name", "description"] with
            /// "description" gives i = 1 and CreateUSIProperty(1); returns null when absent.
            /// </summary>
            public ITdmProperty this[string name]
            {
                get
                {
                    var names = GetNames();
                    for (int i = 0; i < names.Length; i++)
                    {
                        if (string.Equals(names[i], name, StringComparison.Ordinal))
                        {
                            return this[i];
                        }
                    }
                    return null;
                }
            }

            public TdmProperty CreateUSIProperty(int index)
            {
                GetNamesAndFilter();
                // Keys and Values of the same unmodified dictionary enumerate in matching order,
                // so the name and tuple pair up; an out-of-range index throws
                // ArgumentOutOfRangeException.
                string name = _properties.Keys.ElementAt(index);
                var tuple = _properties.Values.ElementAt(index);
                return new TdmProperty(name, tuple.Item1,
                        MapOdsPropertyTypeToTdms(tuple.Item2));
            }

            public ITdmProperty this[int index] { get { return CreateUSIProperty(index); } }

            /// <summary>
            /// Builds a new names array on each call.
            /// </summary>
            public int Count { get { return GetNames().Length; } }

            public bool Contains(string name)
            {
                return GetNames().Contains(name);
            }

            public IEnumerator<ITdmProperty> GetEnumerator()
            {
                // Each item is found by name through a linear search, so a full enumeration takes
                // time quadratic in the property count.
                return GetNames().Select(x => this[x]).GetEnumerator();
            }

            public string[] GetNames()
            {
                GetNamesAndFilter();
                return _properties.Keys.ToArray();
            }
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator(){
                return GetEnumerator();
            }
        }
    }
}
