/*
 * Checks the two readers the service can open a file with, the USI reader with the TDMS data
 * plugin and the wrapper over the TDMS library, against one file written for each test. The
 * theories run the same assertions through both, and one fact reads the same subsets through each.
 * The file gets a unique temporary path and is deleted in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NationalInstruments.Skyline.TDMReader;
using NationalInstruments.Skyline.TDMReader.TdmInterface;
using NationalInstruments.Skyline.TDMReader.USI;
using NationalInstruments.Tdms;
using Xunit;

namespace TDMReader.Tests
{
    /// <summary>The two readers the service opens a file with (OpenedTdmsFile): USI and the TDMS library.</summary>
    public class FileReaderTests : IDisposable
    {
        private static readonly DateTime Start = new DateTime(2024, 7, 1, 12, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// A fresh name for each test instance, so tests never share or overwrite a file.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), "readers_" + Guid.NewGuid().ToString("N") + ".tdms");

        public FileReaderTests()
        {
            // wf_start_time has no fraction, while every Time value has a fraction of 1UL << 63,
            // half a second; the tests check each part separately.
            new TdmsTestFile()
                .Add("/", new Dictionary<string, object> { { "name", "Run 7" }, { "author", "Tester" }, { "runs", 7 } })
                .Add("/'Measured'", new Dictionary<string, object> { { "setup", "A" } })
                .Add("/'Measured'/'Voltage'", new Dictionary<string, object> { { "unit_string", "V" }, { "gain", 2.5 } }, new[] { 0.5, 1.5, 2.5, 3.5, 4.5 })
                .Add("/'Measured'/'Label'", null, new[] { "a", "bb", "", "ccc", "dé" })
                .Add("/'Measured'/'Time'", new Dictionary<string, object> { { "wf_start_time", TdmsTestFile.Time(Start) } },
                    Enumerable.Range(0, 5).Select(i => TdmsTestFile.Time(Start.AddSeconds(i), 1UL << 63)).ToArray())
                .Add("/'Other'/'Count'", null, new[] { 1, 2, 3 })
                .Write(_path);
        }

        public void Dispose() => File.Delete(_path);

        /// <summary>
        /// true gives the USI reader; false opens the library's TdmsFile read-only in the expanded
        /// format and wraps it.
        /// </summary>
        private ITdmDataModel Open(bool useUsi) => useUsi
            ? (ITdmDataModel)USITdmFile.Create(_path, "run7.tdms", USITdmFile.TdmsDataPlugin)
            : new TdmsFileConcrete(new TdmsFile(_path, new TdmsFileOptions(TdmsFileFormat.ExpandedTdms, TdmsFileAccess.Read)));

        /// <summary>
        /// Both readers give tUsiTime seconds shifted by the machine's local UTC offset at that
        /// instant. For example, in a zone at UTC+2 the expected value is Time(utc).Seconds + 7200.
        /// </summary>
        private static long LocalSeconds(DateTime utc) =>
            TdmsTestFile.Time(utc).Seconds + (long)TimeZoneInfo.Local.GetUtcOffset(utc).TotalSeconds;

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PropertiesOfFileGroupAndChannel(bool useUsi)
        {
            using (var file = Open(useUsi))
            {
                Assert.Equal("Tester", file.GetProperty("author").GetValue<string>());
                // Converted so the check holds whichever integer type each reader boxes the value
                // as.
                Assert.Equal(7, Convert.ToInt32(file.GetProperty("runs").GetValue()));
                var group = file.GetChannelGroup("Measured");
                Assert.Equal("A", group.GetProperty("setup").GetValue<string>());
                var voltage = group.GetChannel("Voltage");
                Assert.Equal("V", voltage.GetProperty("unit_string").GetValue<string>());
                Assert.Equal(2.5, voltage.GetProperty("gain").GetValue<double>());
                // The reported property type must be Double whichever reader is used, not only the
                // value.
                Assert.Equal(TdmsPropertyDataType.Double, voltage.GetProperty("gain").TdmsDataType);
                Assert.Equal(LocalSeconds(Start), group.GetChannel("Time").GetProperty("wf_start_time").GetValue<tUsiTime>().sec);
                // Groups come back in the order they were written.
                Assert.Equal(new[] { "Measured", "Other" }, file.GetChannelGroups().Select(g => g.Name));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ChannelLengthAndDataType(bool useUsi)
        {
            using (var file = Open(useUsi))
            {
                var group = file.GetChannelGroup("Measured");
                // Channels keep their written order, and the type of each must match what was
                // written.
                Assert.Equal(new[] { "Voltage", "Label", "Time" }, group.GetChannels().Select(c => c.Name));
                Assert.Equal(new[] { TdmsDataType.DoubleFloat, TdmsDataType.String, TdmsDataType.TimeStamp },
                    group.GetChannels().Select(c => c.TdmsDataType).ToArray());
                Assert.Equal(5, group.GetChannel("Label").DataCount);
                var count = file.GetChannelGroup("Other").GetChannel("Count");
                Assert.Equal(TdmsDataType.I32, count.TdmsDataType);
                Assert.Equal(3, count.DataCount);
            }
        }

        [Fact]
        public void SubsetsOfValuesAreTheSameThroughBothReaders()
        {
            using (var usi = Open(true))
            using (var tdms = Open(false))
            {
                foreach (var file in new[] { usi, tdms })
                {
                    var group = file.GetChannelGroup("Measured");
                    Assert.Equal(new[] { 1.5, 2.5, 3.5 }, group.GetChannel("Voltage").GetData<double>(1, 3));
                    // From index 2, so the empty string and the non-ASCII string are both read
                    // back.
                    Assert.Equal(new[] { "", "ccc", "dé" }, group.GetChannel("Label").GetData<string>(2, 3));
                    var times = group.GetChannel("Time").GetData(3, 2).Cast<tUsiTime>().ToArray();
                    Assert.Equal(new[] { LocalSeconds(Start.AddSeconds(3)), LocalSeconds(Start.AddSeconds(4)) }, times.Select(t => t.sec));
                    // The fraction passes through unchanged while the seconds take the local
                    // offset.
                    Assert.All(times, t => Assert.Equal(1UL << 63, t.fraction));
                    // Count holds ints; converting each boxed value to double lets both readers
                    // pass whatever type they return.
                    Assert.Equal(new[] { 2.0, 3.0 }, file.GetChannelGroup("Other").GetChannel("Count").GetData(1, 2).Cast<object>().Select(Convert.ToDouble));
                }
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UnknownGroupOrChannelIsNull(bool useUsi)
        {
            using (var file = Open(useUsi))
            {
                // An unknown name gives null rather than an exception, for groups and for channels
                // alike.
                Assert.Null(file.GetChannelGroup("Missing"));
                Assert.Null(file.GetChannelGroup("Measured").GetChannel("Missing"));
            }
        }

        [Fact]
        public void UnknownDataPluginDoesNotOpen()
        {
            // Create reports a plugin it cannot find by returning null rather than throwing.
            Assert.Null(USITdmFile.Create(_path, "run7.tdms", "NoSuchPlugin"));
        }
    }
}
