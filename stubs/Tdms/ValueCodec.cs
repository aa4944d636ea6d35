// Stand-in for the NI TDMS .NET library: encoding and decoding of TDMS values and object paths.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace NationalInstruments.Tdms
{
    internal static class ValueCodec
    {
        public static readonly Encoding Utf8 = new UTF8Encoding(false);

        /// <summary>Maps a TDMS type code to the enum; "with unit" floats read as plain floats.</summary>
        public static TdmsDataType TypeOf(uint code)
        {
            return code == 0x19 ? TdmsDataType.Single : code == 0x1A ? TdmsDataType.DoubleFloat : (TdmsDataType)code;
        }

        /// <summary>Size in bytes of one value; 0 for Void and String (variable length).</summary>
        public static int Size(TdmsDataType type)
        {
            switch ((uint)type)
            {
                case 0x00: case 0x20: return 0;
                case 0x01: case 0x05: case 0x21: return 1;
                case 0x02: case 0x06: return 2;
                case 0x03: case 0x07: case 0x09: return 4;
                case 0x04: case 0x08: case 0x0A: case 0x08000C: return 8; // 0x08000C: complex single
                case 0x44: case 0x10000D: return 16;                       // 0x10000D: complex double
                default: throw new NotSupportedException($"TDMS data type 0x{(uint)type:X} is not supported.");
            }
        }

        public static bool IsSupported(TdmsDataType type) => Enum.IsDefined(typeof(TdmsDataType), type);

        /// <summary>Reads an unsigned integer of n bytes in the given byte order.</summary>
        public static ulong Raw(byte[] b, int p, int n, bool bigEndian)
        {
            ulong v = 0;
            if (bigEndian)
            {
                for (int i = 0; i < n; i++) v = (v << 8) | b[p + i];
            }
            else
            {
                for (int i = n - 1; i >= 0; i--) v = (v << 8) | b[p + i];
            }
            return v;
        }

        private static float Float(byte[] b, int p, bool bigEndian)
        {
            return bigEndian ? BitConverter.ToSingle(BitConverter.GetBytes((uint)Raw(b, p, 4, true)), 0) : BitConverter.ToSingle(b, p);
        }

        private static double Double(byte[] b, int p, bool bigEndian)
        {
            return bigEndian ? BitConverter.Int64BitsToDouble((long)Raw(b, p, 8, true)) : BitConverter.ToDouble(b, p);
        }

        /// <summary>Decodes one fixed-size value into its natural CLR type.</summary>
        public static object Box(TdmsDataType type, byte[] b, int p, bool bigEndian)
        {
            switch (type)
            {
                case TdmsDataType.Void: return null;
                case TdmsDataType.I8: return (sbyte)b[p];
                case TdmsDataType.I16: return (short)Raw(b, p, 2, bigEndian);
                case TdmsDataType.I32: return (int)Raw(b, p, 4, bigEndian);
                case TdmsDataType.I64: return (long)Raw(b, p, 8, bigEndian);
                case TdmsDataType.Uint8: return b[p];
                case TdmsDataType.Uint16: return (ushort)Raw(b, p, 2, bigEndian);
                case TdmsDataType.Uint32: return (uint)Raw(b, p, 4, bigEndian);
                case TdmsDataType.Uint64: return Raw(b, p, 8, bigEndian);
                case TdmsDataType.Single: return Float(b, p, bigEndian);
                case TdmsDataType.DoubleFloat: return Double(b, p, bigEndian);
                case TdmsDataType.Boolean: return b[p] != 0;
                case TdmsDataType.TimeStamp:
                    // Little-endian: u64 fraction then i64 seconds; big-endian stores the 128-bit value
                    // the other way round (seconds first).
                    return bigEndian
                        ? new PrecisionDateTime((long)Raw(b, p, 8, true), Raw(b, p + 8, 8, true))
                        : new PrecisionDateTime((long)Raw(b, p + 8, 8, false), Raw(b, p, 8, false));
                default: throw new NotSupportedException($"TDMS data type 0x{(uint)type:X} is not supported.");
            }
        }

        /// <summary>Decodes one value as double without boxing for the numeric types.</summary>
        public static double ToDouble(TdmsDataType type, byte[] b, int p, bool bigEndian)
        {
            switch (type)
            {
                case TdmsDataType.DoubleFloat: return Double(b, p, bigEndian);
                case TdmsDataType.Single: return Float(b, p, bigEndian);
                case TdmsDataType.I8: return (sbyte)b[p];
                case TdmsDataType.I16: return (short)Raw(b, p, 2, bigEndian);
                case TdmsDataType.I32: return (int)Raw(b, p, 4, bigEndian);
                case TdmsDataType.I64: return (long)Raw(b, p, 8, bigEndian);
                case TdmsDataType.Uint8: return b[p];
                case TdmsDataType.Uint16: return (ushort)Raw(b, p, 2, bigEndian);
                case TdmsDataType.Uint32: return (uint)Raw(b, p, 4, bigEndian);
                case TdmsDataType.Uint64: return Raw(b, p, 8, bigEndian);
                default: return Convert<double>(Box(type, b, p, bigEndian));
            }
        }

        public static T Convert<T>(object value)
        {
            return value is T t ? t : (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public static string ToText(object value)
        {
            if (value == null) return string.Empty;
            if (value is string s) return s;
            return value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        /// <summary>Converts a value given to AddProperty into the natural CLR type for the TDMS type.</summary>
        public static object Normalize(TdmsDataType type, object value)
        {
            var c = CultureInfo.InvariantCulture;
            switch (type)
            {
                case TdmsDataType.String: return ToText(value);
                case TdmsDataType.Boolean: return System.Convert.ToBoolean(value, c);
                case TdmsDataType.I8: return System.Convert.ToSByte(value, c);
                case TdmsDataType.I16: return System.Convert.ToInt16(value, c);
                case TdmsDataType.I32: return System.Convert.ToInt32(value, c);
                case TdmsDataType.I64: return System.Convert.ToInt64(value, c);
                case TdmsDataType.Uint8: return System.Convert.ToByte(value, c);
                case TdmsDataType.Uint16: return System.Convert.ToUInt16(value, c);
                case TdmsDataType.Uint32: return System.Convert.ToUInt32(value, c);
                case TdmsDataType.Uint64: return System.Convert.ToUInt64(value, c);
                case TdmsDataType.Single: return System.Convert.ToSingle(value, c);
                case TdmsDataType.DoubleFloat: return System.Convert.ToDouble(value, c);
                case TdmsDataType.TimeStamp:
                    if (value is PrecisionDateTime) return value;
                    throw new ArgumentException("A TimeStamp value must be a PrecisionDateTime.", nameof(value));
                default: throw new ArgumentException($"Type {type} cannot hold a value.", nameof(type));
            }
        }

        /// <summary>Writes one fixed-size value (little-endian) or a length-prefixed string.</summary>
        public static void Write(BinaryWriter w, TdmsDataType type, object value)
        {
            switch (Normalize(type, value))
            {
                case string s: WriteString(w, s); break;
                case bool v: w.Write((byte)(v ? 1 : 0)); break;
                case sbyte v: w.Write(v); break;
                case short v: w.Write(v); break;
                case int v: w.Write(v); break;
                case long v: w.Write(v); break;
                case byte v: w.Write(v); break;
                case ushort v: w.Write(v); break;
                case uint v: w.Write(v); break;
                case ulong v: w.Write(v); break;
                case float v: w.Write(v); break;
                case double v: w.Write(v); break;
                case PrecisionDateTime v: w.Write(v.LabViewFraction); w.Write(v.LabViewSeconds); break;
            }
        }

        public static void WriteString(BinaryWriter w, string s)
        {
            byte[] bytes = Utf8.GetBytes(s);
            w.Write((uint)bytes.Length);
            w.Write(bytes);
        }
    }

    /// <summary>TDMS object paths: "/", "/'group'", "/'group'/'channel'", with ' doubled inside names.</summary>
    internal static class TdmsPath
    {
        public static string Quote(string name) => "/'" + name.Replace("'", "''") + "'";

        public static List<string> Split(string path)
        {
            var parts = new List<string>();
            int i = 0;
            while (i < path.Length)
            {
                if (path[i++] != '/') throw Bad(path);
                if (i == path.Length && parts.Count == 0) break; // the root "/"
                if (i == path.Length || path[i++] != '\'') throw Bad(path);
                var name = new StringBuilder();
                while (true)
                {
                    if (i == path.Length) throw Bad(path);
                    char c = path[i++];
                    if (c != '\'') name.Append(c);
                    else if (i < path.Length && path[i] == '\'') { name.Append('\''); i++; }
                    else break;
                }
                parts.Add(name.ToString());
            }
            return parts;
        }

        private static Exception Bad(string path) => new InvalidDataException($"Invalid TDMS object path \"{path}\".");
    }
}
