using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.TDMReader;
using NationalInstruments.Skyline.TDMReader.TdmInterface;
using NationalInstruments.Skyline.TDMReader.TDMReaderMessages;
using NationalInstruments.TDMReader.DataNavigatorServiceHttpApi;
using TDMReader.Stubs;
using Xunit;

namespace TDMReader.Tests
{
    /// <summary>dfs:// ids opened as the service opens a file (OpenedTdmsFile), against the DataFinder stand-in.</summary>
    public class DataFinderTests : IDisposable
    {
        /// <summary>
        /// Base time for the root "started" property and for the Time channel, whose values step
        /// one second each from here.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2024, 7, 1, 12, 0, 0, DateTimeKind.Utc);
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "dfs_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured before the constructor sets both static switches, so Dispose can put back
        /// whatever other tests had.
        /// </summary>
        private readonly bool _allowFiles = DecomposeFileIdUri.AllowFileUris, _allowDataFinder = DecomposeFileIdUri.AllowDataFinderServerUris;
        private readonly DataFinderStandIn _server;

        public DataFinderTests()
        {
            Directory.CreateDirectory(_folder);
            // The root "name" is what DfsId's query matches on. Label holds an empty string and a
            // non-ASCII one, so string handling and UTF-8 decoding are compared too.
            // TdmsTestFile.Time's second argument is the fraction in 2^-64 s units: 1UL << 63 is
            // half a second and 1UL << 62 a quarter.
            new TdmsTestFile()
                .Add("/", new Dictionary<string, object> { { "name", "Run 7" }, { "author", "Tester" }, { "started", TdmsTestFile.Time(Start, 1UL << 63) } })
                .Add("/'Measured'", new Dictionary<string, object> { { "setup", "A" } })
                .Add("/'Measured'/'Voltage'", new Dictionary<string, object> { { "gain", 2.5 } }, new[] { 0.5, 1.5, 2.5, 3.5, 4.5 })
                .Add("/'Measured'/'Label'", null, new[] { "a", "bb", "", "ccc", "dé" })
                .Add("/'Measured'/'Time'", null, Enumerable.Range(0, 5).Select(i => TdmsTestFile.Time(Start.AddSeconds(i), 1UL << 62)).ToArray())
                .Add("/'Other'/'Count'", new Dictionary<string, object> { { "runs", 7 } }, new[] { 1, 2, 3 })
                .Write(Path.Combine(_folder, "run7.tdms"));
            // Serves the folder just written. The user name and password here are the ones the
            // session InlineData sends; RefusedLoginGivesDataFinderError sends another password.
            _server = new DataFinderStandIn(_folder, 0, "tester", "secret", "Local");
            DecomposeFileIdUri.AllowFileUris = true;
            DecomposeFileIdUri.AllowDataFinderServerUris = true;
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_folder, true);
            DecomposeFileIdUri.AllowFileUris = _allowFiles;
            DecomposeFileIdUri.AllowDataFinderServerUris = _allowDataFinder;
        }

        /// <summary>
        /// The query selects every attribute of aid 1, plain and as instance attributes, where
        /// "name" equals testName. Only the url and the query are escaped. The session suffix is
        /// appended as it stands, so its openSession, userName, password and dataFinder become
        /// separate query parameters of the dfs id.
        /// </summary>
        private string DfsId(string testName, string session = "") =>
            "dfs://datafinder?url=" + Uri.EscapeDataString(_server.Url) + "&query=" + Uri.EscapeDataString(
                "{\"columns\":[{\"aid\":1,\"attribute\":\"*\"},{\"aid\":1,\"attribute\":\"*\",\"aggregate\":\"AG_INSTANCE_ATTRIBUTE\"}]," +
                "\"where\":[{\"condition\":{\"aid\":1,\"attribute\":\"name\",\"operator\":\"OP_EQ\",\"stringArray\":{\"values\":[\"" + testName + "\"]}}}]}") + session;

        /// <summary>
        /// Opens the id the way the service opens a requested file. The specifier carries only
        /// FileId. Release sits in finally, so the opened file is released even when the action or
        /// an assertion throws.
        /// </summary>
        private static void WithFile(string id, Action<ITdmDataModel> action)
        {
            var opened = OpenedTdmsFile.GetOpenedFile(new OneChannelSpecifier { FileId = id }, null, false, "run7.tdms", HttpAuthentication.Create("tester", "key"), true);
            try
            {
                action(opened.Item.File);
            }
            finally
            {
                opened.Release();
            }
        }

        /// <summary>
        /// Compares each expected property's type and value, as one tuple, with the same-named
        /// property of actual. Only expected's properties are walked, so extra properties on actual
        /// don't fail the check; a missing one fails through the null GetProperty result.
        /// </summary>
        private static void SameProperties(ITdmObjectWithProperties expected, ITdmObjectWithProperties actual) =>
            Assert.All(expected.GetProperties(), p => Assert.Equal((p.TdmsDataType, p.GetValue()), (actual.GetProperty(p.Name).TdmsDataType, actual.GetProperty(p.Name).GetValue())));

        [Theory]
        [InlineData("")]
        [InlineData("&openSession=true&userName=tester&password=secret&dataFinder=Local")]
        public void DfsIdGivesWhatTheFileGives(string session)
        {
            // The file URI is opened first and stays open while the dfs id is opened inside it.
            // The first InlineData sends no session parameters; the second sends an openSession
            // login.
            WithFile(new Uri(Path.Combine(_folder, "run7.tdms")).AbsoluteUri, file => WithFile(DfsId("Run 7", session), dfs =>
            {
                SameProperties(file, dfs);
                Assert.Equal(file.GetChannelGroups().Select(g => g.Name), dfs.GetChannelGroups().Select(g => g.Name));
                foreach (var group in file.GetChannelGroups())
                {
                    SameProperties(group, dfs.GetChannelGroup(group.Name));
                    foreach (var channel in group.GetChannels())
                    {
                        var other = dfs.GetChannelGroup(group.Name).GetChannel(channel.Name);
                        Assert.Equal((channel.TdmsDataType, channel.DataCount), (other.TdmsDataType, other.DataCount));
                        SameProperties(channel, other);
                        // GetData(1, 2) is the two values from index 1. Both sides are cast to
                        // object so arrays of the same element type compare element by element.
                        Assert.Equal(channel.GetData(1, 2).Cast<object>(), other.GetData(1, 2).Cast<object>());
                    }
                }
            }));
        }

        [Fact]
        public void QueryMatchingNoFileGivesFileNotFound()
        {
            // The open itself succeeds. FileNotFound is expected only on the first access, so the
            // query's lookup happens after GetOpenedFile returns.
            WithFile(DfsId("Run 8"), dfs => Assert.Equal(TDMReaderErrorCodes.FileNotFound, Assert.Throws<SkylineException>(() => dfs.GetChannelGroups()).Error.Code));
        }

        [Fact]
        public void RefusedLoginGivesDataFinderError()
        {
            // A wrong password fails during the open itself, before the action runs, and gives
            // DataFinderError rather than FileNotFound.
            var error = Assert.Throws<SkylineException>(() => WithFile(DfsId("Run 7", "&openSession=true&userName=tester&password=wrong&dataFinder=Local"), dfs => { }));
            Assert.Equal(TDMReaderErrorCodes.DataFinderError, error.Error.Code);
        }

        [Fact]
        public void OdsDateCountsWallClockSecondsAndFractionDigits()
        {
            // Fourteen digits of wall-clock date and time, then three fraction digits. "250"
            // thousandths is a quarter second, which is 1UL << 62 in 2^-64 units. The expected
            // seconds are Time(Start).Seconds with no local-offset shift, unlike what
            // FileReaderTests expects of the readers.
            var time = IFileHelperFactory.FileHelperImpl.GetTime_("20240701120000250");
            Assert.Equal((TdmsTestFile.Time(Start).Seconds, 1UL << 62), (time.sec, time.fraction));
        }
    }
}
