/*
 * Exposes a file opened through the USI Tdm store as a TDM data model: a root element holds
 * channel groups, groups hold channels, and each level carries properties. Create opens the store
 * read-only and hands it to the returned object, which owns it and disposes it in Dispose. Every
 * wrapper keeps the shared store plus an integer element id, and builds child wrappers on demand
 * from the relation id lists the store reports. Channel types come either from the store or from
 * the "datatype" property, and two parallel switches map them to TDMS property and data types. A
 * small time struct with a seconds-then-fraction comparison sits alongside.
 */
using NationalInstruments;
using NationalInstruments.Skyline.TDMReader.TdmInterface;
using NationalInstruments.Tdms;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;

namespace NationalInstruments.Skyline.TDMReader.USI
{
    /// <summary>
    /// Root of the model; instances come only from Create because the constructor is private, and
    /// the store field is filled in there.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1411:Attribute constructor should not use unnecessary parenthesis", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
    public class USITdmFile : TdmDataModel, ITdmDataModel
    {
        /// <summary>
        /// The USI datastore that represents the USI TDMS plugin.
        /// </summary>
        public const string TdmsDataPlugin = "TDMS";
        /// <summary>
        /// Element id returned by Open for the file itself; GetChannelGroups uses it as the parent
        /// whose "channelgroups" relation is read.
        /// </summary>
        private int _file;
        /// <summary>
        /// Store shared by every nested wrapper built from this file; released only by Dispose, so
        /// no group, channel or property can be read after that.
        /// </summary>
        private Tdm _usiStore;
        /// <summary>
        /// Store type passed to Create; a case-insensitive match with TdmsDataPlugin makes every
        /// channel ask the store for its exact type and size.
        /// </summary>
        private string _dataPlugin;
        private bool _disposed;

        /// <summary>
        /// Property collection for one store element, whose names are read once, filtered, cached,
        /// and then served by name or index.
        /// </summary>
        internal class Usiprops : ITdmPropertyCollection
        {
            private readonly Tdm usi;
            private readonly int element;
            /// <summary>
            /// Filtered name cache; null until the first call to GetNames.
            /// </summary>
            private string[] _names;

            public Usiprops(Tdm usi, int element)
            {
                this.usi = usi;
                this.element = element;
            }

            /// <summary>
            /// Fills the cache on first use: it drops names matching the register pattern, then
            /// drops names whose value comes back as a bare object, and later calls return at once.
            /// </summary>
            private void GetNamesAndFilter()
            {
                if (_names != null)
                {
                    return;
                }

                var names = usi.ElementGetPropertyNames(element);
                // Drops a name containing registertxt, registerint or registerval with a digit
                // anywhere after it; "registertxt3" is dropped, while a plain "registertxt" is
                // kept.
                var matchText = "((registertxt).*[\\d])|((registerint).*[\\d])|((registerval).*[\\d])";
                var regEx = new Regex(matchText);
                var goodNames = names.Where(name => !regEx.IsMatch(name)).ToList();

                for (var i = 0; i < goodNames.Count; i++)
                {
                    tUsiType type;
                    // Each remaining property value is read here once just to test its runtime
                    // type; the output type is not needed for that test.
                    var value = usi.ElementGetPropertyValue(element, goodNames[i], out type);
                    if (value.GetType() == typeof(object))
                    {
                        // After RemoveAt the next name has shifted into slot i, so i is stepped
                        // back to check it on the next pass instead of skipping it.
                        goodNames.RemoveAt(i);
                        i--;
                    }
                }

                _names = goodNames.ToArray();
            }

            /// <summary>
            /// Ordinal linear search over the filtered names, so case must match exactly; returns
            /// null when the name is absent or was filtered out.
            /// </summary>
            public ITdmProperty this[string name]
            {
                get
                {
                    var names = GetNames();
                    for (var i = 0; i < names.Length; i++)
                    {
                        if (string.Equals(names[i], name, StringComparison.Ordinal))
                        {
                            return this[i];
                        }
                    }

                    return null;
                }
            }

            /// <summary>
            /// Reads the value and USI type again on every call and wraps them in a new
            /// TdmProperty, so callers always get a fresh object.
            /// </summary>
            public static TdmProperty CreateUSIProperty(Tdm usi, int id, string propertyName)
            {
                tUsiType type;
                var value = usi.ElementGetPropertyValue(id, propertyName, out type);
                return new TdmProperty(propertyName, value, MapPropertyToTdmsDataType(type));
            }

            /// <summary>
            /// Index is into the filtered name list, not the store's raw list; an index at or past
            /// Count throws from the array access.
            /// </summary>
            public ITdmProperty this[int index]
            {
                get { return CreateUSIProperty(usi, element, GetNames()[index]); }
            }

            public int Count
            {
                get
                {
                    var names = GetNames();
                    return names.Length;
                }
            }

            /// <summary>
            /// Checks the filtered names only, so a register-pattern name reports false even though
            /// the store holds it.
            /// </summary>
            public bool Contains(string name)
            {
                return GetNames().Contains(name);
            }

            /// <summary>
            /// Each item goes through the name indexer, which searches the name list again; n
            /// properties cost about n squared comparisons.
            /// </summary>
            public IEnumerator<ITdmProperty> GetEnumerator()
            {
                return GetNames().Select(x => this[x]).GetEnumerator();
            }

            public string[] GetNames()
            {
                GetNamesAndFilter();
                return _names;
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        /// <summary>
        /// Group wrapper over one element id; its properties come from a Usiprops over that same
        /// id.
        /// </summary>
        [SuppressMessage("Design", "CA1034:Nested types should not be visible", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
        public class UsiChannelGroup : TdmObjectWithProperties, ITdmChannelGroup
        {
            private readonly USITdmFile usi;
            private readonly int element;

            public UsiChannelGroup(USITdmFile usi, int element)
                : base(new Usiprops(usi._usiStore, element))
            {
                this.usi = usi;
                this.element = element;
                // The group name is read from its "name" property once here and not refreshed
                // afterwards.
                Name = (string)GetProperty("name").GetValue();
            }

            /// <summary>
            /// Returns null when no channel has that exact name, because it delegates to the
            /// collection's name indexer.
            /// </summary>
            public ITdmChannel GetChannel(string name)
            {
                return GetChannels()[name];
            }

            [SuppressMessage("Design", "CA1024:Use properties where appropriate", Justification = "Legacy API")]
            public ITdmChannelCollection GetChannels()
            {
                // Builds a new collection on each call, so the channel relation list is read from
                // the store again.
                return new UsiChannelCollection(usi, element);
            }
        }

        /// <summary>
        /// Channel wrapper; its type and size are fixed at construction, and data reads go straight
        /// to the store by element id.
        /// </summary>
        [SuppressMessage("Design", "CA1034:Nested types should not be visible", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
        public class UsiChannel : TdmObjectWithProperties, ITdmChannel
        {
            /// <summary>
            /// Marks a size that was not asked of the store; DataCount then reports -1.
            /// </summary>
            private const long UnknownSize = -1L;
            /// <summary>
            /// Used both as the start offset for whole-channel reads and as the count passed when
            /// the size is unknown.
            /// </summary>
            private const ulong SkipZero = 0UL;

            private readonly USITdmFile usi;
            private readonly int element;
            private tUsiType _type;
            private long _size;

            public UsiChannel(USITdmFile usi, int element)
                : base(new Usiprops(usi._usiStore, element))
            {
                this.usi = usi;
                this.element = element;

                // Asking the store for type and size is done when the CalculateChannelLength flag
                // is set or the store type is TDMS; otherwise the type comes from properties alone
                // and the size stays unknown.
                if (usi.CalculateChannelLength
                    || string.Equals(TdmsDataPlugin, usi._dataPlugin, StringComparison.OrdinalIgnoreCase))
                {
                    CalculateChannelTypeAndLength();
                }
                else
                {
                    _type = ConvertToUsiType(GetProperty("datatype"));

                    // A double channel whose "displaytype" is the string "Time" is treated as
                    // time; for example DT_DOUBLE plus displaytype "Time" gives eTimeUsi and so
                    // TdmsDataType.TimeStamp.
                    if (_type == tUsiType.eFloat64Usi)
                    {
                        ITdmProperty displayTypeProperty = GetProperty("displaytype");
                        if (displayTypeProperty != null
                            && displayTypeProperty.TdmsDataType == TdmsPropertyDataType.String
                            && string.Equals(displayTypeProperty.GetValue<string>(), "Time", StringComparison.Ordinal))
                        {
                            _type = tUsiType.eTimeUsi;
                        }
                    }

                    // We know what type it is, we just don't know the size. Set to unknown
                    _size = UnknownSize;
                }

                Name = (string)GetProperty("name").GetValue();
            }

            /// <summary>
            /// Fills both _type and _size from one store call; the unsigned size is cast to long
            /// for DataCount.
            /// </summary>
            private void CalculateChannelTypeAndLength()
            {
                ulong size;
                usi._usiStore.ChannelGetTypeAndSize(element, out _type, out size);
                _size = (long)size;
            }

            /// <summary>
            /// Turns the -1 marker into zero so it can be passed to the store as an unsigned count,
            /// since casting -1 to ulong would give the largest ulong value.
            /// </summary>
            private ulong GetChannelLengthIfKnownOrZero()
            {
                return _size == UnknownSize
                    ? SkipZero
                    : (ulong)_size;
            }

            /// <summary>
            /// Maps the "datatype" string to a USI type; complex types map to the float type of
            /// their part width, and any unlisted name falls back to double.
            /// </summary>
            private static tUsiType ConvertToUsiType(ITdmProperty dataTypeProperty)
            {
                string dataTypeName = dataTypeProperty.GetValue<string>();

                switch (dataTypeName)
                {
                    case "DT_STRING":
                        return tUsiType.eStringUsi;

                    case "DT_FLOAT":
                        return tUsiType.eFloat32Usi;

                    case "DT_DOUBLE":
                        return tUsiType.eFloat64Usi;

                    case "DT_LONG":
                        return tUsiType.eInt32Usi;

                    case "DT_BYTE":
                        return tUsiType.eUInt8Usi;

                    case "DT_SHORT":
                        return tUsiType.eInt16Usi;

                    case "DT_DATE":
                        return tUsiType.eTimeUsi;

                    case "DT_LONGLONG":
                        return tUsiType.eInt64Usi;

                    case "DT_COMPLEX":
                        return tUsiType.eFloat32Usi;

                    case "DT_DCOMPLEX":
                        return tUsiType.eFloat64Usi;

                    default:
                        return tUsiType.eFloat64Usi;
                }
            }

            public TdmsDataType TdmsDataType
            {
                get { return MapToTdmsDataType(_type); }
            }

            /// <summary>
            /// Either the store-reported length or -1 when the type came from properties.
            /// </summary>
            public long DataCount
            {
                get { return _size; }
            }

            /// <summary>
            /// A zero count returns an empty array without calling the store; otherwise index and
            /// count are cast to ulong, so a negative value would become a huge unsigned number.
            /// </summary>
            public TData[] GetData<TData>(int index, int count)
            {
                object values;
                if (count != 0)
                {
                    values = usi._usiStore.ChannelGetValues(element, (ulong)index, (ulong)count);
                }
                else
                {
                    values = Array.Empty<TData>();
                }

                return CastReturnValue<TData>(values);
            }

            /// <summary>
            /// An array of exactly TData is returned as is, and a single TData value is wrapped in
            /// a one-element array; anything else, such as a double[] asked for as float, gives
            /// null.
            /// </summary>
            private static TData[] CastReturnValue<TData>(object values)
            {
                if (values == null)
                {
                    return null;
                }

                if (values is TData[])
                {
                    return (TData[])values;
                }

                if (values is TData)
                {
                    return new[] { (TData)values };
                }

                return null;
            }

            /// <summary>
            /// Untyped read: zero count gives an empty object array, and a non-array store result
            /// is wrapped in a one-element object array.
            /// </summary>
            public Array GetData(int index, int count)
            {
                var values = count == 0 ? Array.Empty<object>() : usi._usiStore.ChannelGetValues(element, (ulong)index, (ulong)count);
                if (values is Array)
                {
                    return (Array)values;
                }

                return new[] { values };
            }

            /// <summary>
            /// Reads the whole channel through GetAllValues and returns null when the result type
            /// does not match TData.
            /// </summary>
            public TData[] GetData<TData>()
            {
                return CastReturnValue<TData>(GetAllValues());
            }

            /// <summary>
            /// Starts at offset zero and passes either the known size or zero as the count.
            /// </summary>
            private object GetAllValues()
            {
                return usi._usiStore.ChannelGetValues(element, SkipZero, GetChannelLengthIfKnownOrZero());
            }

            /// <summary>
            /// Same wrapping rule as the ranged untyped read, applied to the whole-channel read.
            /// </summary>
            public Array GetData()
            {
                var values = GetAllValues();
                if (values is Array)
                {
                    return (Array)values;
                }

                return new[] { values };
            }
        }

        /// <summary>
        /// Channel list for one group; it holds the relation ids read at construction and creates a
        /// new UsiChannel for every access.
        /// </summary>
        [SuppressMessage("Design", "CA1034:Nested types should not be visible", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
        public class UsiChannelCollection : TdmObjectWithProperties, ITdmChannelCollection
        {
            private readonly USITdmFile usi;
            private readonly int element;
            private int[] _channelList;

            public UsiChannelCollection(USITdmFile usi, int element)
                : base(new Usiprops(usi._usiStore, element))
            {
                this.usi = usi;
                this.element = element;
                // Snapshot of the group's channel ids; Count and the integer indexer use this
                // array and do not re-read the store.
                _channelList = usi._usiStore.ElementGetRelations(element, "channels");
            }

            public ITdmChannel this[string name]
            {
                get
                {
                    // Builds a channel for each id until one matches, and each build may query the
                    // store for type and size; with duplicate names the first in relation order
                    // wins.
                    for (int i = 0; i < Count; i++)
                    {
                        var candidate = this[i];
                        if (string.Equals(candidate.GetProperty("name").GetValue<string>(), name, StringComparison.Ordinal))
                        {
                            return candidate;
                        }
                    }

                    return null;
                }
            }

            public ITdmChannel this[int index]
            {
                get { return new UsiChannel(usi, _channelList[index]); }
            }

            public int Count
            {
                get { return _channelList.Length; }
            }

            /// <summary>
            /// Runs the full name search, so a miss builds every channel in the group.
            /// </summary>
            public bool Contains(string name)
            {
                return this[name] != null;
            }

            public IEnumerator<ITdmChannel> GetEnumerator()
            {
                return GetEnumeratorGuts();
            }

            /// <summary>
            /// Each step of the enumeration builds a new channel, so enumerating twice gives
            /// distinct objects.
            /// </summary>
            public IEnumerator<ITdmChannel> GetEnumeratorGuts()
            {
                return _channelList.Select(x => new UsiChannel(usi, x)).GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumeratorGuts();
            }
        }

        /// <summary>
        /// Group list under the file element; ids are read once at construction for Count and index
        /// access.
        /// </summary>
        [SuppressMessage("Design", "CA1034:Nested types should not be visible", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
        public class UsiChannelGroupCollection : TdmObjectWithProperties, ITdmChannelGroupCollection
        {
            private readonly USITdmFile usi;
            private readonly int element;
            private int[] _groupsList;

            public UsiChannelGroupCollection(USITdmFile usi, int element)
                : base(new Usiprops(usi._usiStore, element))
            {
                this.usi = usi;
                this.element = element;
                _groupsList = usi._usiStore.ElementGetRelations(element, "channelgroups");
            }

            public ITdmChannelGroup this[string name]
            {
                get
                {
                    // The name lookup reads the relation list from the store afresh instead of
                    // using the snapshot, then builds groups until the first ordinal match on
                    // "name".
                    int[] groupsList = usi._usiStore.ElementGetRelations(element, "channelgroups");
                    for (int i = 0; i < groupsList.Length; i++)
                    {
                        var candidate = new UsiChannelGroup(usi, groupsList[i]);
                        if (string.Equals(candidate.GetProperty("name").GetValue<string>(), name, StringComparison.Ordinal))
                        {
                            return candidate;
                        }
                    }

                    return null;
                }
            }

            public ITdmChannelGroup this[int index]
            {
                get { return new UsiChannelGroup(usi, _groupsList[index]); }
            }

            public int Count
            {
                get { return _groupsList.Length; }
            }

            /// <summary>
            /// Lazily builds one UsiChannelGroup per stored id as enumeration proceeds.
            /// </summary>
            public IEnumerator<ITdmChannelGroup> GetEnumerator()
            {
                return _groupsList.Select(x => new UsiChannelGroup(usi, x)).GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        /// <inheritdoc/>
        public string CachingHash
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Creates an instance of the<see cref="USITdmFile"/> class.
        /// </summary>
        /// <param name="filePath">The path to the TDM file.</param>
        /// <param name="filename">The file name.</param>
        /// <param name="storeType">The store type of the USI datastore.</param>
        /// <returns>Returns an instance of the <see cref="USITdmFile"/> class. </returns>
        public static USITdmFile Create(string filePath, string filename, string storeType)
        {
            // Held in a local so that the finally block disposes it on every path that does not
            // hand it over.
            Tdm usiStore = null;
            try
            {
                usiStore = new Tdm(150u);
                var index = string.IsNullOrEmpty(storeType)
                    ? usiStore.Open(filePath, tUsiOpenMode.eUSI_OPENMODE_READONLY)
                    : usiStore.Open(filePath, storeType, tUsiOpenMode.eUSI_OPENMODE_READONLY);

                // A zero index is taken as a failed open: null is returned and the finally block
                // disposes the store.
                if (index == 0)
                {
                    return null;
                }

                var file = new USITdmFile(filePath, filename, new Usiprops(usiStore, index))
                {
                    _usiStore = usiStore,
                    _dataPlugin = storeType
                };
                // Clearing the local after handing the store to the new object stops the finally
                // block from disposing a store that the file now owns.
                usiStore = null;
                file._file = index;
                return file;
            }
            finally
            {
                usiStore?.Dispose();
            }
        }

        /// <summary>
        /// The root property collection is a Usiprops over the file's own element id, and the
        /// display name is the filename argument.
        /// </summary>
        private USITdmFile(string filePath, string filename, ITdmPropertyCollection props)
            : base(props)
        {
            Name = filename;
        }

        /// <summary>
        /// Maps a USI type to a property type; no-type, enum, string and any unlisted value all
        /// give String.
        /// </summary>
        private static TdmsPropertyDataType MapPropertyToTdmsDataType(tUsiType type)
        {
            switch (type)
            {
                case tUsiType.eNoTypeUsi:
                    return TdmsPropertyDataType.String;
                case tUsiType.eInt8Usi:
                    return TdmsPropertyDataType.I8;
                case tUsiType.eInt16Usi:
                    return TdmsPropertyDataType.I16;
                case tUsiType.eInt32Usi:
                    return TdmsPropertyDataType.I32;
                case tUsiType.eInt64Usi:
                    return TdmsPropertyDataType.I64;
                case tUsiType.eUInt8Usi:
                    return TdmsPropertyDataType.Uint8;
                case tUsiType.eUInt16Usi:
                    return TdmsPropertyDataType.Uint16;
                case tUsiType.eUInt32Usi:
                    return TdmsPropertyDataType.Uint32;
                case tUsiType.eUInt64Usi:
                    return TdmsPropertyDataType.Uint64;
                case tUsiType.eFloat32Usi:
                    return TdmsPropertyDataType.Single;
                case tUsiType.eFloat64Usi:
                    return TdmsPropertyDataType.Double;
                case tUsiType.eEnumUsi:
                case tUsiType.eStringUsi:
                    return TdmsPropertyDataType.String;
                case tUsiType.eTimeUsi:
                    return TdmsPropertyDataType.TimeStamp;
            }

            return TdmsPropertyDataType.String;
        }

        /// <summary>
        /// Same mapping as for properties, but expressed in channel data types (DoubleFloat rather
        /// than Double). The two switches must be kept in step.
        /// </summary>
        private static TdmsDataType MapToTdmsDataType(tUsiType type)
        {
            switch (type)
            {
                case tUsiType.eNoTypeUsi:
                    return TdmsDataType.String;
                case tUsiType.eInt8Usi:
                    return TdmsDataType.I8;
                case tUsiType.eInt16Usi:
                    return TdmsDataType.I16;
                case tUsiType.eInt32Usi:
                    return TdmsDataType.I32;
                case tUsiType.eInt64Usi:
                    return TdmsDataType.I64;
                case tUsiType.eUInt8Usi:
                    return TdmsDataType.Uint8;
                case tUsiType.eUInt16Usi:
                    return TdmsDataType.Uint16;
                case tUsiType.eUInt32Usi:
                    return TdmsDataType.Uint32;
                case tUsiType.eUInt64Usi:
                    return TdmsDataType.Uint64;
                case tUsiType.eFloat32Usi:
                    return TdmsDataType.Single;
                case tUsiType.eFloat64Usi:
                    return TdmsDataType.DoubleFloat;
                case tUsiType.eEnumUsi:
                case tUsiType.eStringUsi:
                    return TdmsDataType.String;
                case tUsiType.eTimeUsi:
                    return TdmsDataType.TimeStamp;
            }

            return TdmsDataType.String;
        }

        /// <summary>
        /// Null when no group has that exact name, since it goes through the collection's name
        /// indexer.
        /// </summary>
        public ITdmChannelGroup GetChannelGroup(string name)
        {
            return GetChannelGroups()[name];
        }

        [SuppressMessage("Design", "CA1024:Use properties where appropriate", Justification = "Legacy API")]
        public ITdmChannelGroupCollection GetChannelGroups()
        {
            // A new collection on each call, rooted at the element id saved by Create.
            return new UsiChannelGroupCollection(this, _file);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Suppressing finalization after an explicit dispose keeps any subclass finalizer from
            // repeating the work.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the UsiTdmFile and its resources.
        /// </summary>
        /// <param name="disposing">Whether or not managed items should be disposed.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated calls harmless, because later calls return before touching the store.
            if (_disposed)
            {
                return;
            }

            // The store is disposed only on the explicit path; the flag is set on both paths.
            if (disposing)
            {
                _usiStore?.Dispose();
            }

            _disposed = true;
        }
    }

    /// <summary>
    /// Time value split into whole seconds and an unsigned fraction, compared with seconds first.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:Element should begin with upper-case letter", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
    public struct tUsiTime
    {
        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1307:Accessible fields should begin with upper-case letter", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
        public ulong fraction;
        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1307:Accessible fields should begin with upper-case letter", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
        public long sec;

        /// <summary>
        /// Returns the sign of the seconds comparison, and compares fractions only when the seconds
        /// are equal; for example sec 5 with fraction 10 against sec 5 with fraction 20 gives a
        /// negative result.
        /// </summary>
        public static int Compare(tUsiTime t1, tUsiTime t2)
        {
            int secondsComparison = t1.sec.CompareTo(t2.sec);
            if (secondsComparison != 0)
            {
                return secondsComparison;
            }

            return t1.fraction.CompareTo(t2.fraction);
        }
    }
}
