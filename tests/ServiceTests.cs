using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using NationalInstruments.Skyline.TDMReader;
using Newtonsoft.Json.Linq;
using TDMReader.Stubs;
using Xunit;

namespace TDMReader.Tests
{
    /// <summary>Every job through the service as a host joins it: HTTP through the gateway, bus messages on the bus.</summary>
    [Collection("Service")]
    public class ServiceTests
    {
        /// <summary>
        /// Base time of the Time channel; its samples lie one second apart from here.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2024, 7, 1, 12, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// These are static because xUnit builds a new instance for each test; one file and one
        /// second service then serve the whole class.
        /// </summary>
        private static string _fileUri, _plainId, _tdmsLibrary;
        private readonly ServiceFixture _service;

        public ServiceTests(ServiceFixture service)
        {
            _service = service;
            // Only the first instance writes the file; the later ones reuse the stored ids.
            if (_plainId == null)
            {
                // The root has author=Tester. Measured holds Time (four timestamps), Voltage
                // (doubles with a unit) and Label (strings a, b, a, c); Other holds Count (ints 3,
                // 1, 3).
                var file = new TdmsTestFile()
                    .Add("/", new Dictionary<string, object> { { "author", "Tester" } })
                    .Add("/'Measured'/'Time'", null, Enumerable.Range(0, 4).Select(i => TdmsTestFile.Time(Start.AddSeconds(i))).ToArray())
                    .Add("/'Measured'/'Voltage'", new Dictionary<string, object> { { "unit_string", "V" } }, new[] { 0.5, 1.5, 2.5, 1.5 })
                    .Add("/'Measured'/'Label'", null, new[] { "a", "b", "a", "c" })
                    .Add("/'Other'/'Count'", null, new[] { 3, 1, 3 });
                _fileUri = _service.WriteFile("run7.tdms", file);
                // The same bytes go under files/run7 in the file service, so the plain id "run7"
                // resolves to an identical file.
                _plainId = _service.AddToFileService("run7", "run7.tdms", file);
            }
        }

        /// <summary>The gateway of the service reading with USI (shipped settings) or with the TDMS library.</summary>
        private string Prefix(bool usi) => usi ? _service.Prefix : _tdmsLibrary ?? (_tdmsLibrary = _service.Start(new Dictionary<string, object> { { "UseUSIAPI", false } }));

        private static string Id(bool plain) => plain ? _plainId : _fileUri;

        /// <summary>
        /// Anonymous object whose property names serialize to the channel-specification JSON:
        /// fileId, groupName and channelName.
        /// </summary>
        private static object Channel(string fileId, string group, string channel) => new { fileId, groupName = group, channelName = channel };

        /// <summary>
        /// Unwraps JSON values into plain CLR objects for comparison with object arrays; Newtonsoft
        /// reads JSON integers as long, which is why counts are compared with 4L and 3L.
        /// </summary>
        private static object[] Values(IEnumerable<JToken> tokens) => tokens.Select(v => ((JValue)v).Value).ToArray();

        [Fact]
        public void RootEndpoint()
        {
            var (status, body) = _service.Get("RootEndpoint");
            Assert.Equal(HttpStatusCode.OK, status);
            // The version map must report readData as available under v1.
            Assert.True((bool)body["v1"]["operations"]["readData"]["available"]);
        }

        [Fact]
        public void RootEndpointWithVersion()
        {
            Assert.Equal(1, (int)_service.Get("RootEndpointWithVersion", "version=v1").Body["operations"]["readData"]["version"]);
            // Only v1 exists, so asking for v2 must answer NotFound.
            Assert.Equal(HttpStatusCode.NotFound, _service.Get("RootEndpointWithVersion", "version=v2").Status);
        }

        /// <summary>
        /// The two cases cross reader and id form: USI with the plain id, and the TDMS library with
        /// the file URI.
        /// </summary>
        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public void GetAllFileInfo(bool usi, bool plain)
        {
            // A file URI holds ':' and '/', so it is URL-encoded before it goes into the query
            // string.
            var (status, body) = _service.Get("GetAllFileInfo", "fileId=" + WebUtility.UrlEncode(Id(plain)), Prefix(usi));
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("Tester", (string)body["properties"]["properties"].Single(p => (string)p["name"] == "author")["value"]);
            // Voltage is the second channel of the first group, Measured.
            var voltage = body["groups"][0]["channels"][1];
            Assert.Equal(new object[] { "Voltage", 4L, "DoubleFloat" }, Values(new[] { voltage["name"], voltage["dataCount"], voltage["dataType"] }));
        }

        [Fact]
        public void GetGroups()
        {
            // take=1 keeps only the first group name, while returnCount still reports both groups
            // as a total of 2.
            var (status, body) = _service.Get("GetGroups", "fileId=" + WebUtility.UrlEncode(_fileUri) + "&take=1&returnCount=true", Prefix(false));
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(new object[] { "Measured" }, Values(body["names"]));
            Assert.Equal(2, (int)body["totalCount"]);
        }

        [Fact]
        public void GetChannels()
        {
            // A plain id needs no encoding; skip=1 drops Time and leaves Voltage and Label.
            var body = _service.Get("GetChannels", "fileId=" + _plainId + "&groupName=Measured&skip=1").Body;
            Assert.Equal(new object[] { "Voltage", "Label" }, Values(body["names"]));
        }

        [Fact]
        public void GetMultipleFileInfo()
        {
            var body = _service.Post("GetMultipleFileInfo", new { fileIds = new[] { _fileUri, _plainId } }).Body;
            // The answers come back in request order and echo each fileId, so body[1] belongs to
            // the plain id.
            Assert.Equal(new object[] { _fileUri, _plainId }, Values(body.Select(f => f["fileId"])));
            Assert.Equal(new object[] { "Measured", "Other" }, Values(body[1]["groups"].Select(g => g["name"])));
        }

        [Fact]
        public void QueryChannels()
        {
            // calculateChannelLength asks for dataCount, which is 3 for the three Count values.
            var body = _service.Post("QueryChannels", new { channelSpecifications = new[] { Channel(_fileUri, "Other", "Count") }, calculateChannelLength = true }).Body;
            var channel = body.Single()["groups"].Single()["channels"].Single();
            Assert.Equal(new object[] { "Count", 3L }, Values(new[] { channel["name"], channel["dataCount"] }));
        }

        /// <summary>
        /// These cases cross the other way from GetAllFileInfo: USI with the file URI, and the TDMS
        /// library with the plain id.
        /// </summary>
        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void QueryData(bool usi, bool plain)
        {
            var id = Id(plain);
            // One xy pair: Time as x, and two y channels of different types, so both numericData
            // and stringData are exercised.
            var (status, body) = _service.Post("QueryData", new { channelSpecifications = new { xyChannels = new[]
            {
                new { xChannel = Channel(id, "Measured", "Time"), yChannels = new[] { Channel(id, "Measured", "Voltage"), Channel(id, "Measured", "Label") } },
            } } }, Prefix(usi));
            Assert.Equal(HttpStatusCode.OK, status);
            var data = body["data"].Single();
            // Time values arrive in stringData; Newtonsoft parses ISO date strings into DateTime,
            // which lets them compare with Start.
            Assert.Equal(new object[] { Start, Start.AddSeconds(3) }, Values(new[] { data["x"]["stringData"].First, data["x"]["stringData"].Last }));
            // Voltage comes back in numericData and Label in stringData, each keeping the file's
            // order.
            Assert.Equal(new object[] { 0.5, 1.5, 2.5, 1.5, "a", "b", "a", "c" }, Values(data["y"][0]["numericData"]).Concat(Values(data["y"][1]["stringData"])));
        }

        [Fact]
        public void QueryUniqueValues()
        {
            var body = _service.Post("QueryUniqueValues", new { channelSpecifications = new[] { Channel(_fileUri, "Measured", "Label") }, maxNumberOfUniqueValues = 10 }).Body;
            // The four labels a, b, a, c reduce to three distinct values, a, b and c.
            Assert.Equal(new object[] { "a", "b", "c" }, Values(body["uniqueValues"].Single()["stringData"]));
        }

        [Fact]
        public void CreateCalculatedResult()
        {
            // The function y0*2 is applied to Voltage; the three output names lead to a new file,
            // calc.tdms, in the file service.
            var (status, body) = _service.Post("CreateCalculatedResult", new { workspaceId = "ws", channelSpecifications = new { xyChannels = new[]
            {
                new { yChannels = new[] { Channel(_plainId, "Measured", "Voltage") }, dataWindow = new { function = "y0*2", outputObjectNames = new[] { "Double", "Calc", "calc.tdms" } } },
            } } });
            Assert.Equal(HttpStatusCode.OK, status);
            var result = body.Single();
            // The answer names a fileId in the file service, and calc.tdms must exist under
            // files/{fileId}.
            Assert.True(File.Exists(Path.Combine(_service.Folder, "files", (string)result["fileId"], "calc.tdms")));
            // The returned result is fed back as a y-channel specification, so it must carry the
            // fields that a channel specification needs.
            var read = _service.Post("QueryData", new { channelSpecifications = new { xyChannels = new[] { new { yChannels = new[] { result } } } } }).Body;
            // Doubling 0.5, 1.5, 2.5 and 1.5 gives 1, 3, 5 and 3.
            Assert.Equal(new object[] { 1.0, 3.0, 5.0, 3.0 }, Values(read["data"][0]["y"][0]["numericData"]));
        }

        [Fact]
        public void QueryDataInRowsCompilesOneClassForTheSameNames()
        {
            // outputObjectNames with no function make QueryData answer rows whose values sit under
            // the name "volts".
            var request = new { channelSpecifications = new { xyChannels = new[]
            {
                new { yChannels = new[] { Channel(_fileUri, "Measured", "Voltage") }, dataWindow = new { outputObjectNames = new[] { "volts" } } },
            } } };
            // Counts the loaded assemblies that define a type named Transposed; a new row class
            // would add one.
            Func<int> compiled = () => AppDomain.CurrentDomain.GetAssemblies().Count(a => a.GetType("Transposed") != null);
            // The first call may compile the class; the count is taken after it.
            _service.Post("QueryData", request);
            var before = compiled();
            var (status, body) = _service.Post("QueryData", request);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(new object[] { 0.5, 1.5, 2.5, 1.5 }, Values(body["data"][0].Select(row => row["volts"])));
            // A second request with the same names must reuse the class and load no new assembly.
            Assert.Equal(before, compiled());
        }

        /// <summary>
        /// Each case is a bus message name, a request with an ID placeholder, a JSON path into the
        /// answer, and the expected values joined with commas.
        /// </summary>
        [Theory]
        [InlineData("TDMReaderQueryDataRequest", "{channelSpecifications:{xyChannels:[{yChannels:[{fileId:'ID',groupName:'Measured',channelName:'Voltage'}]}]}}", "returnedXYData.data[0].y[0].numericData[*]", "0.5,1.5,2.5,1.5")]
        [InlineData("TDMReaderQueryUniqueValuesRequest", "{channelSpecifications:[{fileId:'ID',groupName:'Other',channelName:'Count'}],maxNumberOfUniqueValues:10}", "uniqueValues[0].numericData[*]", "1,3")]
        [InlineData("TDMReaderGetGroupsRequest", "{fileId:'ID',limits:{skip:1}}", "groups.names[*]", "Other")]
        [InlineData("TDMReaderQueryFilesRequest", "{fileIds:['ID']}", "files[0].groups[0].channels[*].name", "Time,Voltage,Label")]
        [InlineData("TDMReaderQueryChannelsRequest", "{channelSpecifications:[{fileId:'ID',groupName:'Measured',channelName:'Label'}]}", "files[0].groups[0].channels[*].dataType", "String")]
        [InlineData("TDMReaderGetChannelsRequest", "{fileId:'ID',groupName:'Measured',limits:{take:2,returnCount:true}}", "channels.names[*]", "Time,Voltage")]
        public void BusMessage(string message, string request, string path, string expected)
        {
            // ID is replaced by the plain id before parsing.
            var (status, body) = _service.Post("messages/" + message, JObject.Parse(request.Replace("ID", _plainId)));
            Assert.Equal(HttpStatusCode.OK, status);
            // Invariant culture keeps 0.5 from becoming 0,5 under another locale, so the joined
            // text compares exactly.
            Assert.Equal(expected, string.Join(",", body.SelectTokens(path).Select(v => Convert.ToString(((JValue)v).Value, System.Globalization.CultureInfo.InvariantCulture))));
        }

        [Fact]
        public void NoApiKeyIsUnauthorized()
        {
            // Without the X-API-Key header both the method route and the messages route must
            // answer Unauthorized.
            Assert.Equal(HttpStatusCode.Unauthorized, _service.Get("GetGroups", "fileId=" + _plainId, apiKey: null).Status);
            Assert.Equal(HttpStatusCode.Unauthorized, _service.Post("messages/TDMReaderGetGroupsRequest", new { fileId = _plainId }, apiKey: null).Status);
        }

        [Fact]
        public void UnknownPlainIdIsFileNotFound()
        {
            var (status, body) = _service.Get("GetGroups", "fileId=nosuchid");
            Assert.Equal(HttpStatusCode.NotFound, status);
            // The error body carries the error name and the unknown id as its only argument.
            Assert.Equal(new object[] { "TDMReader.FileNotFound", "nosuchid" }, Values(new[] { body["name"], body["args"].Single() }));
        }

        [Fact]
        public void FileUriRefusedWhenNotAllowed()
        {
            // The static switch is turned off alongside the new service's AllowFileURIs setting;
            // it is shared by every service in the process.
            DecomposeFileIdUri.AllowFileUris = false;
            try
            {
                var prefix = _service.Start(new Dictionary<string, object> { { "AllowFileURIs", false } });
                var (status, body) = _service.Get("GetGroups", "fileId=" + WebUtility.UrlEncode(_fileUri), prefix);
                Assert.Equal(HttpStatusCode.BadRequest, status);
                Assert.Equal("TDMReader.UnknownIdService", (string)body["name"]);
            }
            finally
            {
                // The switch is restored even on failure, so that other tests using file URIs are
                // not refused.
                DecomposeFileIdUri.AllowFileUris = true;
            }
        }

        [Fact]
        public void QueryDataOnDataFinderFile()
        {
            // A copy of the test file goes into a separate folder for the DataFinderStandIn
            // server.
            var folder = Directory.CreateDirectory(Path.Combine(_service.Folder, "datafinder")).FullName;
            File.Copy(new Uri(_fileUri).LocalPath, Path.Combine(folder, "run7.tdms"), true);
            using (var dataFinder = new DataFinderStandIn(folder, 0, "tester", "secret", "Local"))
            {
                var id = "dfs://datafinder?url=" + Uri.EscapeDataString(dataFinder.Url) + "&query=" + Uri.EscapeDataString(
                    "{\"columns\":[{\"aid\":1,\"attribute\":\"*\"}],\"where\":[{\"condition\":{\"aid\":1,\"attribute\":\"name\",\"operator\":\"OP_EQ\",\"stringArray\":{\"values\":[\"run7.tdms\"]}}}]}");
                var (status, body) = _service.Post("QueryData", new { channelSpecifications = new { xyChannels = new[]
                {
                    new { xChannel = Channel(id, "Measured", "Time"), yChannels = new[] { Channel(id, "Measured", "Voltage") } },
                } } });
                Assert.Equal(HttpStatusCode.OK, status);
                var data = body["data"].Single();
                Assert.Equal(new object[] { Start, Start.AddSeconds(3) }, Values(new[] { data["x"]["stringData"].First, data["x"]["stringData"].Last }));
                // Reading through the DataFinder id must give the same times and voltages as
                // reading the file directly.
                Assert.Equal(new object[] { 0.5, 1.5, 2.5, 1.5 }, Values(data["y"][0]["numericData"]));
            }
        }
    }
}
