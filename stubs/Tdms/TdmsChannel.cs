// Stand-in for the NI TDMS .NET library: TdmsChannel (typed data of one channel; read on demand from a
// file opened for reading, or buffered by AppendData for a file opened for writing).
using System;
using System.Collections.Generic;
using System.IO;

namespace NationalInstruments.Tdms
{
    public sealed class TdmsChannel : ITdmsContainerObject, IDisposable
    {
        private readonly TdmsReader _reader;                         // null for channels being written
        private readonly List<DataRun> _runs = new List<DataRun>();
        private readonly List<Array> _appended = new List<Array>();
        private TdmsDataType _dataType;
        private long _dataCount;

        /// <summary>A new channel for writing; add it to a group with TdmsChannelGroup.AddChannel.</summary>
        public TdmsChannel(string name, TdmsDataType dataType)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            _dataType = dataType;
        }

        internal TdmsChannel(string name, TdmsReader reader)
        {
            Name = name;
            _reader = reader;
        }

        internal PropertyBag Properties { get; } = new PropertyBag();

        public string Name { get; }

        /// <summary>The "description" property, "" if absent.</summary>
        public string Description => Properties.Text("description");

        /// <summary>The type from the channel's raw data index; Void if the file never gives one.</summary>
        public TdmsDataType TdmsDataType => _dataType;

        /// <summary>Total number of values.</summary>
        public long DataCount => _dataCount;

        public TdmsPropertyCollection GetProperties() => Properties.ToCollection();

        /// <summary>Adds or replaces a property; String accepts any value (null gives "").</summary>
        public void AddProperty(string name, TdmsPropertyDataType dataType, object value) => Properties.Add(name, dataType, value);

        /// <summary>Buffers values for writing; they are converted to the channel type when the file is disposed.</summary>
        public void AppendData<T>(T[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (_reader != null) throw new InvalidOperationException("The channel belongs to a file opened for reading.");
            if (_dataType == TdmsDataType.Void) throw new InvalidOperationException("A Void channel cannot hold data.");
            _appended.Add(data);
            _dataCount += data.Length;
        }

        /// <summary>
        /// count values from index converted to T: double from any numeric type, string for strings,
        /// PrecisionDateTime for time stamps, object for boxed values. count is cut at the end of the data.
        /// </summary>
        public T[] GetData<T>(int index, int count)
        {
            if (index < 0 || index > _dataCount) throw new ArgumentOutOfRangeException(nameof(index));
            if (count < 0) throw new ArgumentOutOfRangeException(nameof(count));
            count = (int)Math.Min(count, _dataCount - index);
            if (count == 0) return new T[0];
            if (_reader == null) throw new InvalidOperationException("Data can only be read from a file opened for reading.");
            if (_dataType == TdmsDataType.String)
            {
                string[] strings = _reader.ReadStrings(_runs, index, count);
                return typeof(T) == typeof(string) ? (T[])(object)strings : Array.ConvertAll(strings, ValueCodec.Convert<T>);
            }
            if (typeof(T) == typeof(double))
                return (T[])(object)_reader.ReadFixed(_runs, index, count, (r, b, p) => ValueCodec.ToDouble(r.Type, b, p, r.BigEndian));
            return _reader.ReadFixed(_runs, index, count, (r, b, p) => ValueCodec.Convert<T>(ValueCodec.Box(r.Type, b, p, r.BigEndian)));
        }

        /// <summary>All values converted to T.</summary>
        public T[] GetData<T>() => GetData<T>(0, checked((int)_dataCount));

        /// <summary>All values as an object[] of boxed values (PrecisionDateTime for time stamps).</summary>
        public Array GetData() => GetData<object>();

        /// <summary>count values from index as an object[] of boxed values.</summary>
        public Array GetData(int index, int count) => GetData<object>(index, count);

        /// <summary>Nothing to release: the file owns the data.</summary>
        public void Dispose()
        {
        }

        internal void SetType(TdmsDataType type) => _dataType = type;

        internal void AddRun(DataRun run)
        {
            run.Start = _dataCount;
            _runs.Add(run);
            _dataCount += run.Count;
        }

        /// <summary>The buffered values in TDMS raw layout (strings: u32 end offsets, then UTF-8 bytes).</summary>
        internal byte[] EncodeData()
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream, ValueCodec.Utf8);
            if (_dataType == TdmsDataType.String)
            {
                var texts = new List<byte[]>();
                foreach (Array array in _appended)
                    foreach (object value in array) texts.Add(ValueCodec.Utf8.GetBytes(ValueCodec.ToText(value)));
                uint end = 0;
                foreach (byte[] text in texts) w.Write(end = checked(end + (uint)text.Length));
                foreach (byte[] text in texts) w.Write(text);
            }
            else
            {
                foreach (Array array in _appended)
                {
                    if (array is double[] doubles && _dataType == TdmsDataType.DoubleFloat)
                        foreach (double d in doubles) w.Write(d);
                    else
                        foreach (object value in array) ValueCodec.Write(w, _dataType, value);
                }
            }
            w.Flush();
            return stream.ToArray();
        }
    }
}
