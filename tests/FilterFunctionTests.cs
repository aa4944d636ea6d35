/*
 * Tests the data window's filter and function expressions through QueryData. A helper writes the
 * given channels into group G of a file named after the calling test. It turns the window's lists
 * of channel names into channel specifiers of that file, then returns the first data group of the
 * answer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TDMReader.Tests
{
    /// <summary>The data window's filter and function through QueryData.</summary>
    [Collection("Service")]
    public class FilterFunctionTests
    {
        private readonly ServiceFixture _service;

        public FilterFunctionTests(ServiceFixture service)
        {
            _service = service;
        }

        /// <summary>
        /// Writes the channels into group G of a file named after the test and queries the y channels with the
        /// window; the window's *Channels lists of names become channel specifiers of that file.
        /// </summary>
        internal static JToken QueryData(ServiceFixture service, Dictionary<string, double[]> channels, string[] y, object window, [CallerMemberName] string name = null)
        {
            // CallerMemberName fills name with the test's method name, so each test writes its own
            // file.
            var file = new TdmsTestFile();
            foreach (var channel in channels)
            {
                file.Add("/'G'/'" + channel.Key + "'", null, channel.Value);
            }

            var id = service.WriteFile(name + ".tdms", file);
            JObject Channel(JToken n) => JObject.FromObject(new { fileId = id, groupName = "G", channelName = (string)n });
            var dataWindow = JObject.FromObject(window);
            // Every window property whose name ends in "Channels" (filterChannels here) has its
            // names replaced by full specifier objects. The list is materialized first, so no
            // property value is replaced while Properties() is still being walked.
            foreach (var list in dataWindow.Properties().Where(p => p.Name.EndsWith("Channels")).ToList())
            {
                list.Value = new JArray(list.Value.Select(Channel));
            }

            var (status, body) = service.Post("QueryData", DecimationTests.Body(id, null, y, dataWindow));
            // Passes the body as the failure message, so a refused request shows the service's
            // reply.
            Assert.True(HttpStatusCode.OK == status, body?.ToString());
            return body["data"][0];
        }

        [Fact]
        public void FunctionAfterAFilterNamesTheYChannels()
        {
            // f0 refers to the first filter channel: f is 1, 2, 3, so rows 2 and 3 are kept. y1
            // refers to the second y channel, b, so the function gives 20 * 2 = 40 and 30 * 2 =
            // 60, and that result comes back as y[0].
            var data = QueryData(_service, new Dictionary<string, double[]> { ["a"] = new[] { 1.0, 2, 3 }, ["b"] = new[] { 10.0, 20, 30 }, ["f"] = new[] { 1.0, 2, 3 } },
                new[] { "a", "b" }, new { filter = "f0 > 1", filterChannels = new[] { "f" }, function = "y1 * 2" });
            Assert.Equal(new[] { 40.0, 60 }, DecimationTests.Values(data["y"][0]));
        }

        [Fact]
        public void FilterWithinANarrowerWindowReadsTheSubset()
        {
            // With no x channel, x is the index, equal to a's values. Inside the window 2..6 the
            // filter y0 > 3 is expected to leave only 4 and 5, in both y and x, so the value at x
            // = 6 is not returned.
            var data = QueryData(_service, new Dictionary<string, double[]> { ["a"] = new[] { 0.0, 1, 2, 3, 4, 5, 6, 7, 8, 9 } },
                new[] { "a" }, new { xmin = 2, xmax = 6, filter = "y0 > 3" });
            Assert.Equal(new[] { 4.0, 5 }, DecimationTests.Values(data["y"][0]));
            Assert.Equal(new[] { 4.0, 5 }, DecimationTests.Values(data["x"]));
        }
    }
}
