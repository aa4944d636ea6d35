// Stand-in for the NI TDMS .NET library: the segment and metadata parser and the random-access raw data
// reader behind TdmsFile/TdmsChannel (written from the public TDMS file format description).
using System;
using System.Collections.Generic;
using System.IO;

namespace NationalInstruments.Tdms
{
    /// <summary>
    /// Where a channel's values lie in one segment: Chunks repeated chunks of PerChunk values, the first
    /// value at Offset, chunks ChunkSize bytes apart, values Stride bytes apart (interleaved: the row size).
    /// </summary>
    internal sealed class DataRun
    {
        public long Start;      // index of the run's first value in the channel
        public long Offset;
        public long PerChunk;
        public long Chunks;
        public long ChunkSize;
        public int Stride;
        public TdmsDataType Type;
        public bool BigEndian;

        public long Count => PerChunk * Chunks;
    }

    internal sealed class TdmsReader : IDisposable
    {
        private const uint TocMetaData = 1 << 1, TocNewObjList = 1 << 2, TocRawData = 1 << 3;
        private const uint TocInterleaved = 1 << 5, TocBigEndian = 1 << 6;
        private const int LeadInSize = 28;
        private const int MaxPiece = 1 << 16, MaxPieceBytes = 1 << 22; // limits of one positional read

        private readonly FileStream _stream;
        private readonly object _sync = new object();

        private sealed class RawIndex
        {
            public TdmsDataType Type;
            public long Count;
            public long Bytes; // per chunk, incl. the offset table for strings
        }

        private sealed class ObjState
        {
            public TdmsChannel Channel; // null for the root and groups
            public PropertyBag Props;
            public RawIndex Last;       // for "same index as before" (0x00000000)
        }

        private struct Entry
        {
            public ObjState Obj;
            public RawIndex Index; // null: no data in this segment
        }

        public TdmsReader(string path)
        {
            _stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        }

        public void Dispose()
        {
            lock (_sync) _stream.Dispose();
        }

        /// <summary>Thread-safe positional read of exactly count bytes.</summary>
        public byte[] Read(long offset, int count)
        {
            var buffer = new byte[count];
            lock (_sync)
            {
                _stream.Position = offset;
                for (int done = 0; done < count;)
                {
                    int n = _stream.Read(buffer, done, count - done);
                    if (n <= 0) throw new EndOfStreamException("Unexpected end of TDMS file.");
                    done += n;
                }
            }
            return buffer;
        }

        /// <summary>Reads all segments' metadata into the file's groups, channels and properties.</summary>
        public void Load(TdmsFile file)
        {
            var states = new Dictionary<string, ObjState>(StringComparer.Ordinal);
            var list = new List<Entry>();
            long length = _stream.Length, pos = 0;
            while (pos + LeadInSize <= length)
            {
                byte[] lead = Read(pos, LeadInSize);
                if (lead[0] != 'T' || lead[1] != 'D' || lead[2] != 'S' || lead[3] != 'm')
                    throw new InvalidDataException($"No TDMS segment at offset {pos}.");
                uint toc = (uint)ValueCodec.Raw(lead, 4, 4, false);
                bool bigEndian = (toc & TocBigEndian) != 0;
                var leadIn = new MetaReader(lead, 8, bigEndian);
                uint version = leadIn.U32();
                if (version != 4712 && version != 4713)
                    throw new InvalidDataException($"Unsupported TDMS version {version} at offset {pos}.");
                ulong next = leadIn.U64(), rawOffset = leadIn.U64();
                long start = pos + LeadInSize;
                // Incomplete last segment: the next-segment offset is all ones or points past the end.
                bool incomplete = next == ulong.MaxValue || next > (ulong)(length - start);
                long end = incomplete ? length : start + (long)next;
                if (rawOffset > (ulong)(end - start)) break; // metadata itself is cut off
                long dataStart = start + (long)rawOffset;
                if ((toc & TocMetaData) != 0)
                {
                    var meta = new MetaReader(Read(start, (int)rawOffset), 0, bigEndian);
                    var baseList = (toc & TocNewObjList) != 0 ? new List<Entry>() : new List<Entry>(list);
                    list = ReadMetadata(file, meta, states, baseList);
                }
                if ((toc & TocRawData) != 0 && end > dataStart)
                    AddRuns(list, dataStart, end, (toc & TocInterleaved) != 0, bigEndian);
                if (incomplete || end <= pos) break;
                pos = end;
            }
        }

        private List<Entry> ReadMetadata(TdmsFile file, MetaReader m, Dictionary<string, ObjState> states, List<Entry> list)
        {
            var at = new Dictionary<ObjState, int>();
            for (int i = 0; i < list.Count; i++) at[list[i].Obj] = i;
            uint objects = m.U32();
            for (uint i = 0; i < objects; i++)
            {
                string path = m.Str();
                if (!states.TryGetValue(path, out ObjState state))
                    states[path] = state = CreateState(file, path);
                uint indexLength = m.U32();
                RawIndex index = null;
                if (indexLength == 0)
                {
                    index = state.Last ?? throw new InvalidDataException($"No earlier raw data index for {path}.");
                }
                else if (indexLength == 0x69120000 || indexLength == 0x69130000)
                {
                    // Any DAQmx raw data index makes this stub throw, so Load fails and files
                    // logged that way cannot be opened here. NI's own TDMS readers do read
                    // DAQmx-logged files, decoding the values with the scaling information stored
                    // in the file.
                    throw new NotSupportedException("DAQmx raw data is not supported.");
                }
                else if (indexLength != uint.MaxValue)
                {
                    TdmsDataType type = ValueCodec.TypeOf(m.U32());
                    m.U32(); // array dimension, always 1
                    long count = (long)m.U64();
                    long bytes = type == TdmsDataType.String ? (long)m.U64() : count * ValueCodec.Size(type);
                    index = state.Last = new RawIndex { Type = type, Count = count, Bytes = bytes };
                    if (state.Channel != null && type != TdmsDataType.Void) state.Channel.SetType(type);
                }
                var entry = new Entry { Obj = state, Index = index };
                if (at.TryGetValue(state, out int k))
                {
                    list[k] = entry;
                }
                else
                {
                    at[state] = list.Count;
                    list.Add(entry);
                }
                uint properties = m.U32();
                for (uint j = 0; j < properties; j++)
                {
                    TdmsProperty property = m.Property();
                    if (property != null) state.Props.Set(property);
                }
            }
            return list;
        }

        private ObjState CreateState(TdmsFile file, string path)
        {
            List<string> parts = TdmsPath.Split(path);
            if (parts.Count == 0) return new ObjState { Props = file.RootProperties };
            TdmsChannelGroup group = file.GetOrAddGroup(parts[0]);
            if (parts.Count == 1) return new ObjState { Props = group.Properties };
            if (parts.Count > 2) return new ObjState { Props = new PropertyBag() }; // not a TDMS level: ignored
            TdmsChannel channel = group.GetOrAddChannel(parts[1], this);
            return new ObjState { Channel = channel, Props = channel.Properties };
        }

        private static void AddRuns(List<Entry> list, long dataStart, long end, bool interleaved, bool bigEndian)
        {
            var items = list.FindAll(e => e.Index != null && e.Index.Count > 0 && e.Index.Type != TdmsDataType.Void);
            if (items.Count == 0) return;
            long raw = end - dataStart;
            if (interleaved)
            {
                // One value of every channel per row; repeated chunks simply continue the rows.
                int row = 0;
                foreach (Entry e in items)
                {
                    int size = ValueCodec.Size(e.Index.Type);
                    if (size == 0) throw new NotSupportedException("Interleaved variable-length data is not supported.");
                    row += size;
                }
                long rows = raw / row, column = 0;
                foreach (Entry e in items)
                {
                    Add(e, dataStart + column, rows, 1, 0, row, bigEndian);
                    column += ValueCodec.Size(e.Index.Type);
                }
                return;
            }

            long chunk = 0;
            foreach (Entry e in items) chunk += e.Index.Bytes;
            if (chunk <= 0) return;
            long chunks = raw / chunk, rest = raw % chunk, offset = dataStart;
            if (chunks > 0)
            {
                foreach (Entry e in items)
                {
                    Add(e, offset, e.Index.Count, chunks, chunk, ValueCodec.Size(e.Index.Type), bigEndian);
                    offset += e.Index.Bytes;
                }
            }
            // Incomplete last chunk: keep what is fully present.
            offset = dataStart + chunks * chunk;
            foreach (Entry e in items)
            {
                if (rest <= 0) break;
                int size = ValueCodec.Size(e.Index.Type);
                if (e.Index.Bytes <= rest) Add(e, offset, e.Index.Count, 1, chunk, size, bigEndian);
                else if (size > 0 && rest / size > 0) Add(e, offset, rest / size, 1, chunk, size, bigEndian);
                rest -= e.Index.Bytes;
                offset += e.Index.Bytes;
            }
        }

        private static void Add(Entry e, long offset, long perChunk, long chunks, long chunkSize, int stride, bool bigEndian)
        {
            e.Obj.Channel?.AddRun(new DataRun
            {
                Offset = offset, PerChunk = perChunk, Chunks = chunks, ChunkSize = chunkSize,
                Stride = stride, Type = e.Index.Type, BigEndian = bigEndian,
            });
        }

        /// <summary>Calls piece(run, chunkOffset, indexInChunk, n, destination) for the pieces of a value range.</summary>
        private static void Walk(List<DataRun> runs, long index, int count, Action<DataRun, long, long, int, int> piece)
        {
            int lo = 0, hi = runs.Count - 1;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) / 2;
                if (runs[mid].Start <= index) lo = mid; else hi = mid - 1;
            }
            int r = lo, done = 0;
            while (done < count)
            {
                DataRun run = runs[r];
                long rel = index + done - run.Start;
                if (rel >= run.Count)
                {
                    r++;
                    continue;
                }
                long chunk = rel / run.PerChunk, k = rel % run.PerChunk;
                int n = (int)Math.Min(Math.Min(run.PerChunk - k, count - done), Math.Min(MaxPiece, MaxPieceBytes / Math.Max(1, run.Stride)));
                piece(run, run.Offset + chunk * run.ChunkSize, k, n, done);
                done += n;
            }
        }

        /// <summary>Reads fixed-size values; decode gets the run (type, byte order), the buffer and a position.</summary>
        public T[] ReadFixed<T>(List<DataRun> runs, long index, int count, Func<DataRun, byte[], int, T> decode)
        {
            var result = new T[count];
            Walk(runs, index, count, (run, chunkOffset, k, n, dst) =>
            {
                int size = ValueCodec.Size(run.Type);
                if (size == 0) throw new InvalidDataException($"Cannot read {run.Type} values as fixed-size data.");
                byte[] buffer = Read(chunkOffset + k * run.Stride, (n - 1) * run.Stride + size);
                for (int i = 0; i < n; i++) result[dst + i] = decode(run, buffer, i * run.Stride);
            });
            return result;
        }

        /// <summary>Reads strings: per chunk a table of u32 end offsets, then the UTF-8 bytes.</summary>
        public string[] ReadStrings(List<DataRun> runs, long index, int count)
        {
            var result = new string[count];
            Walk(runs, index, count, (run, chunkOffset, k, n, dst) =>
            {
                if (run.Type != TdmsDataType.String) throw new InvalidDataException($"Cannot read {run.Type} values as strings.");
                int first = k == 0 ? 0 : 1; // the table entry before k gives the start offset
                byte[] table = Read(chunkOffset + (k - first) * 4, (n + first) * 4);
                uint begin = first == 0 ? 0 : (uint)ValueCodec.Raw(table, 0, 4, run.BigEndian);
                uint last = (uint)ValueCodec.Raw(table, (n + first - 1) * 4, 4, run.BigEndian);
                byte[] text = Read(chunkOffset + run.PerChunk * 4 + begin, checked((int)(last - begin)));
                uint previous = begin;
                for (int i = 0; i < n; i++)
                {
                    uint endOffset = (uint)ValueCodec.Raw(table, (i + first) * 4, 4, run.BigEndian);
                    result[dst + i] = ValueCodec.Utf8.GetString(text, (int)(previous - begin), (int)(endOffset - previous));
                    previous = endOffset;
                }
            });
            return result;
        }
    }

    /// <summary>Sequential reader over an in-memory metadata block in the segment's byte order.</summary>
    internal sealed class MetaReader
    {
        private readonly byte[] _buffer;
        private readonly bool _bigEndian;
        private int _pos;

        public MetaReader(byte[] buffer, int pos, bool bigEndian)
        {
            _buffer = buffer;
            _pos = pos;
            _bigEndian = bigEndian;
        }

        private int Take(long n)
        {
            if (n < 0 || n > _buffer.Length - _pos) throw new InvalidDataException("Truncated TDMS metadata.");
            int at = _pos;
            _pos += (int)n;
            return at;
        }

        public uint U32() => (uint)ValueCodec.Raw(_buffer, Take(4), 4, _bigEndian);

        public ulong U64() => ValueCodec.Raw(_buffer, Take(8), 8, _bigEndian);

        public string Str()
        {
            uint n = U32();
            return ValueCodec.Utf8.GetString(_buffer, Take(n), (int)n);
        }

        /// <summary>Reads name, type and value; returns null for value types the library does not expose.</summary>
        public TdmsProperty Property()
        {
            string name = Str();
            TdmsDataType type = ValueCodec.TypeOf(U32());
            if (type == TdmsDataType.String) return new TdmsProperty(name, TdmsPropertyDataType.String, Str());
            int at = Take(ValueCodec.Size(type));
            if (!ValueCodec.IsSupported(type)) return null;
            return new TdmsProperty(name, (TdmsPropertyDataType)type, ValueCodec.Box(type, _buffer, at, _bigEndian));
        }
    }
}
