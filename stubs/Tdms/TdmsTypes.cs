// Stand-in for the NI TDMS .NET library (NationalInstruments.Tdms): enums, file options, the container
// interface, properties and the read-only collections handed out by files and groups.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NationalInstruments.Tdms
{
    /// <summary>Channel data types; the numeric values are the TDMS type codes.</summary>
    public enum TdmsDataType
    {
        Void = 0, I8 = 1, I16 = 2, I32 = 3, I64 = 4, Uint8 = 5, Uint16 = 6, Uint32 = 7, Uint64 = 8,
        Single = 9, DoubleFloat = 10, String = 0x20, Boolean = 0x21, TimeStamp = 0x44,
    }

    /// <summary>Property data types; the numeric values are the TDMS type codes.</summary>
    public enum TdmsPropertyDataType
    {
        Void = 0, I8 = 1, I16 = 2, I32 = 3, I64 = 4, Uint8 = 5, Uint16 = 6, Uint32 = 7, Uint64 = 8,
        Single = 9, Double = 10, String = 0x20, Boolean = 0x21, TimeStamp = 0x44,
    }

    public enum TdmsFileFormat { ExpandedTdms, NI_Streaming }

    public enum TdmsFileAccess { Read, Write }

    public sealed class TdmsFileOptions
    {
        public TdmsFileOptions(TdmsFileFormat format, TdmsFileAccess access)
        {
            Format = format;
            Access = access;
        }

        public TdmsFileFormat Format { get; }

        public TdmsFileAccess Access { get; }
    }

    /// <summary>Implemented by channel groups and channels.</summary>
    public interface ITdmsContainerObject
    {
        string Name { get; }

        string Description { get; }

        TdmsPropertyCollection GetProperties();
    }

    /// <summary>One property: a name, a type and a value of the natural CLR type for that type.</summary>
    public sealed class TdmsProperty
    {
        private readonly object _value;

        internal TdmsProperty(string name, TdmsPropertyDataType type, object value)
        {
            Name = name;
            TdmsDataType = type;
            _value = value;
        }

        public string Name { get; }

        public TdmsPropertyDataType TdmsDataType { get; }

        /// <summary>string, bool, double, float, the integer types or PrecisionDateTime.</summary>
        public object GetValue() => _value;
    }

    /// <summary>A snapshot of an object's properties, in the order they were first defined.</summary>
    public sealed class TdmsPropertyCollection : ReadOnlyCollection<TdmsProperty>
    {
        internal TdmsPropertyCollection(IList<TdmsProperty> items) : base(items) { }
    }

    /// <summary>A snapshot of a file's channel groups.</summary>
    public sealed class TdmsChannelGroupCollection : ReadOnlyCollection<TdmsChannelGroup>
    {
        internal TdmsChannelGroupCollection(IList<TdmsChannelGroup> items) : base(items) { }
    }

    /// <summary>A snapshot of a group's channels.</summary>
    public sealed class TdmsChannelCollection : ReadOnlyCollection<TdmsChannel>
    {
        internal TdmsChannelCollection(IList<TdmsChannel> items) : base(items) { }
    }

    /// <summary>Properties of one object; a later definition of a name replaces the earlier value.</summary>
    internal sealed class PropertyBag
    {
        private readonly List<TdmsProperty> _list = new List<TdmsProperty>();
        private readonly Dictionary<string, int> _index = new Dictionary<string, int>(StringComparer.Ordinal);

        public IReadOnlyList<TdmsProperty> Items => _list;

        public void Set(TdmsProperty property)
        {
            if (_index.TryGetValue(property.Name, out int i))
            {
                _list[i] = property;
            }
            else
            {
                _index[property.Name] = _list.Count;
                _list.Add(property);
            }
        }

        public void Add(string name, TdmsPropertyDataType type, object value)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            Set(new TdmsProperty(name, type, ValueCodec.Normalize((TdmsDataType)type, value)));
        }

        /// <summary>The property value as text, "" when the property is absent.</summary>
        public string Text(string name)
        {
            return _index.TryGetValue(name, out int i) ? ValueCodec.ToText(_list[i].GetValue()) : string.Empty;
        }

        public TdmsPropertyCollection ToCollection() => new TdmsPropertyCollection(_list.ToArray());
    }
}
