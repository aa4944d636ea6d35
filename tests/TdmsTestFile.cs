/*
 * Builds TDMS files in memory, object by object, and writes each as a single segment. Add records
 * a path, its properties and an optional data array, and takes its TDMS type from the array's
 * element type. Write fills two streams side by side: the metadata (object list, raw data indexes
 * and properties) and the raw data. It then writes a lead-in, whose two offsets come from the
 * stream lengths, followed by both streams. Strings carry a 32-bit length prefix, string channels
 * use an offset table, and timestamps come from Time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace TDMReader.Tests
{
    /// <summary>
    /// Writes a one-segment TDMS file by hand (public TDMS format), so that the readers are tested on
    /// bytes that neither of them wrote: root, group and channel properties, and contiguous raw data.
    /// </summary>
    public sealed class TdmsTestFile
    {
        /// <summary>
        /// TDMS data type codes for the four value kinds this writer supports.
        /// </summary>
        private const uint TypeI32 = 3, TypeDouble = 10, TypeString = 0x20, TypeTimeStamp = 0x44;
        /// <summary>
        /// Objects are kept in Add order, which is the order both the metadata and the raw data are
        /// written in.
        /// </summary>
        private readonly List<(string Path, Dictionary<string, object> Properties, uint Type, Array Data)> _objects = new List<(string, Dictionary<string, object>, uint, Array)>();

        public TdmsTestFile Add(string path, Dictionary<string, object> properties = null, Array data = null)
        {
            // Any array that is not double, int or string, including null, is typed as a
            // timestamp; with null data the type is never written.
            var type = data is double[] ? TypeDouble : data is int[] ? TypeI32 : data is string[] ? TypeString : TypeTimeStamp;
            _objects.Add((path, properties ?? new Dictionary<string, object>(), type, data));
            return this;
        }

        public void Write(string path)
        {
            var meta = new MemoryStream();
            var raw = new MemoryStream();
            var m = new BinaryWriter(meta);
            var r = new BinaryWriter(raw);
            // The metadata starts with the number of objects.
            m.Write(_objects.Count);
            foreach (var o in _objects)
            {
                WriteString(m, o.Path);
                if (o.Data == null)
                {
                    // This marker is written in place of a raw data index when an object has no
                    // data.
                    m.Write(0xFFFFFFFFu);
                }
                else
                {
                    // The raw position before this object's values, used below to measure a string
                    // channel's total size.
                    var start = raw.Length;
                    WriteValues(r, o.Type, o.Data);
                    // Index length counting its own 4 bytes: 4 + type 4 + dimension 4 + count 8 =
                    // 20, plus 8 more for a string's total size = 28.
                    m.Write(o.Type == TypeString ? 28u : 20u);
                    m.Write(o.Type);
                    m.Write(1u);
                    m.Write((ulong)o.Data.Length);
                    if (o.Type == TypeString)
                    {
                        // For a, b, a, c this is 4 offsets × 4 bytes + 4 text bytes = 20.
                        m.Write((ulong)(raw.Length - start));
                    }
                }

                // The property count is written even when it is zero, because every object carries
                // one.
                m.Write(o.Properties.Count);
                foreach (var p in o.Properties)
                {
                    WriteString(m, p.Key);
                    // Each property's type is read from its CLR value in the same way as for data
                    // arrays, and any other value type counts as a timestamp.
                    var type = p.Value is double ? TypeDouble : p.Value is int ? TypeI32 : p.Value is string ? TypeString : TypeTimeStamp;
                    m.Write(type);
                    WriteValue(m, type, p.Value);
                }
            }

            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("TDSm"));
                // The lead-in holds the tag, these flags, a version, and then the two offsets
                // below.
                w.Write(0x2u | 0x4u | 0x8u);
                w.Write(4713u);
                // The next-segment offset spans the metadata plus the raw data, which together
                // make up the whole rest of the single segment.
                w.Write((ulong)(meta.Length + raw.Length));
                // The raw data offset is the metadata length, since the raw data follows the
                // metadata directly.
                w.Write((ulong)meta.Length);
                w.Write(meta.ToArray());
                w.Write(raw.ToArray());
            }
        }

        /// <summary>A TDMS timestamp: seconds since 1904-01-01 UTC and 2^-64 fractions.</summary>
        public static (long Seconds, ulong Fraction) Time(DateTime utc, ulong fraction = 0) =>
            ((long)(utc - new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds, fraction);

        private static void WriteValues(BinaryWriter w, uint type, Array data)
        {
            // Non-string values are written back to back, each at its fixed size.
            if (type != TypeString)
            {
                foreach (var value in data)
                {
                    WriteValue(w, type, value);
                }

                return;
            }

            var bytes = data.Cast<string>().Select(Encoding.UTF8.GetBytes).ToList();
            var end = 0u;
            foreach (var b in bytes)
            {
                // String channels first write each value's running end offset: a, b, a, c give 1,
                // 2, 3, 4.
                w.Write(end += (uint)b.Length);
            }

            // The UTF-8 bytes follow as one block; Write(byte[]) adds no length prefix here.
            bytes.ForEach(w.Write);
        }

        private static void WriteValue(BinaryWriter w, uint type, object value)
        {
            switch (value)
            {
                case double d: w.Write(d); break;
                case int i: w.Write(i); break;
                case string s when type == TypeString: WriteString(w, s); break;
                // A timestamp is written as its fraction first and its seconds second.
                case ValueTuple<long, ulong> t: w.Write(t.Item2); w.Write(t.Item1); break;
                default: throw new ArgumentException("Unsupported value " + value);
            }
        }

        private static void WriteString(BinaryWriter w, string s)
        {
            var bytes = Encoding.UTF8.GetBytes(s);
            // TDMS strings use a 32-bit byte count; BinaryWriter.Write(string) would add its own
            // variable-length prefix instead, so the bytes are written by hand.
            w.Write(bytes.Length);
            w.Write(bytes);
        }
    }
}
