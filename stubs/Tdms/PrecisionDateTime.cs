// Stand-in for the NI TDMS .NET library: NationalInstruments.PrecisionDateTime, a TDMS/LabVIEW time stamp
// (UTC seconds since 1904-01-01 plus 2^-64 fractions of a second).
using System;
using System.Globalization;

namespace NationalInstruments
{
    public struct PrecisionDateTime
    {
        private static readonly DateTime Epoch = new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        internal PrecisionDateTime(long seconds, ulong fraction)
        {
            LabViewSeconds = seconds;
            LabViewFraction = fraction;
        }

        /// <summary>Whole seconds since 1904-01-01 00:00:00 UTC.</summary>
        public long LabViewSeconds { get; }

        /// <summary>Fraction of a second in units of 2^-64 s.</summary>
        public ulong LabViewFraction { get; }

        /// <summary>
        /// Builds a time stamp from LabVIEW seconds since 1904 and a 2^-64 fraction. With
        /// DateTimeKind.Local the seconds are local wall-clock seconds and are converted to UTC with
        /// the local offset at that instant; otherwise they are taken as UTC.
        /// </summary>
        public static PrecisionDateTime FromLabViewTime(long seconds, ulong fraction, DateTimeKind kind)
        {
            if (kind == DateTimeKind.Local)
            {
                seconds -= LocalOffsetSeconds(seconds);
            }
            return new PrecisionDateTime(seconds, fraction);
        }

        private static long LocalOffsetSeconds(long localSeconds)
        {
            long min = (DateTime.MinValue.Ticks - Epoch.Ticks) / TimeSpan.TicksPerSecond + 86400;
            long max = (DateTime.MaxValue.Ticks - Epoch.Ticks) / TimeSpan.TicksPerSecond - 86400;
            if (localSeconds < min || localSeconds > max)
            {
                return (long)TimeZoneInfo.Local.BaseUtcOffset.TotalSeconds;
            }
            var local = new DateTime(Epoch.Ticks + localSeconds * TimeSpan.TicksPerSecond, DateTimeKind.Local);
            return (long)TimeZoneInfo.Local.GetUtcOffset(local).TotalSeconds;
        }

        public override string ToString()
        {
            long ticks = (long)(LabViewFraction / (double)ulong.MaxValue * TimeSpan.TicksPerSecond);
            try
            {
                return Epoch.AddSeconds(LabViewSeconds).AddTicks(ticks).ToString("o", CultureInfo.InvariantCulture);
            }
            catch (ArgumentOutOfRangeException)
            {
                return LabViewSeconds.ToString(CultureInfo.InvariantCulture) + "s+" + LabViewFraction.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
