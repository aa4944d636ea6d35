/*
 * Each test writes its own file through the shared ServiceFixture of the "Service" collection,
 * posts a QueryData body and checks the decimated x or y values in the JSON answer. Body and
 * Values are also used by FilterFunctionTests and GroupingTests.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TDMReader.Tests
{
    /// <summary>Decimation rules through the service's HTTP QueryData.</summary>
    [Collection("Service")]
    public class DecimationTests
    {
        /// <summary>
        /// Internal so GroupingTests can build time channels from the same base.
        /// </summary>
        internal static readonly DateTime Start = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// 1000 values cycling 0 to 6, so any run of at least seven points has minimum 0 and
        /// maximum 6.
        /// </summary>
        private static readonly double[] Sevens = Enumerable.Range(0, 1000).Select(i => (double)(i % 7)).ToArray();
        private readonly ServiceFixture _service;

        public DecimationTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public void WindowStartingBinsBeforeTheData()
        {
            var id = _service.WriteFile("late.tdms", new TdmsTestFile()
                .Add("/'G'/'X'", null, Enumerable.Range(1000, 1000).Select(i => (double)i).ToArray())
                .Add("/'G'/'Y'", null, Sevens));
            // X runs from 1000 to 1999 while the window starts at 0, so the early bins hold no
            // data. The first x values expected are 1000 and 1006, where Y (i % 7) is 0 and 6, the
            // minimum and maximum of the first bin that holds points.
            var (status, body) = _service.Post("QueryData", Body(id, "X", new[] { "Y" }, new { xmin = 0, xmax = 2000, decimatex = 100 }));
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(new[] { 1000.0, 1006.0 }, Values(body["data"][0]["x"]).Take(2));
        }

        /// <summary>useWaveformProperties (no wf_ properties here) keeps the Y channels decimated together.</summary>
        [Fact]
        public void TimeChannelAfterAnEmptyChannel()
        {
            var id = _service.WriteFile("time.tdms", new TdmsTestFile()
                .Add("/'G'/'A'", null, Sevens)
                .Add("/'G'/'E'", null, new double[0])
                .Add("/'G'/'T'", null, Enumerable.Range(0, 1000).Select(i => TdmsTestFile.Time(Start.AddSeconds(i))).ToArray()));
            // 1000 points in 10 bins is 100 points a bin, and two values a bin gives 20. The time
            // channel rises steadily, so the first bin's two values are indexes 0 and 99, that is
            // Start and Start + 99 s. The empty E before T must not shift them.
            var (_, body) = _service.Post("QueryData", Body(id, null, new[] { "A", "E", "T" }, new { decimatex = 10, useWaveformProperties = true }));
            // Time values come back as strings under stringData and are parsed by the JSON reader
            // as DateTime.
            var times = body["data"][0]["y"][2]["stringData"].Select(t => (DateTime)t).ToList();
            Assert.Equal(new[] { Start, Start.AddSeconds(99) }, times.Take(2));
            Assert.Equal(20, times.Count);
        }

        [Fact]
        public void TwoEmptyChannelsBeforeOne()
        {
            var id = _service.WriteFile("empties.tdms", new TdmsTestFile()
                .Add("/'G'/'A'", null, Sevens)
                .Add("/'G'/'E'", null, new double[0])
                .Add("/'G'/'F'", null, new double[0])
                .Add("/'G'/'B'", null, Sevens));
            var (_, body) = _service.Post("QueryData", Body(id, null, new[] { "A", "E", "F", "B" }, new { decimatex = 10, useWaveformProperties = true }));
            var y = body["data"][0]["y"];
            // Each non-empty channel gives 20 values (10 bins, two each) and each empty one gives
            // none. A and B hold the same data, so their results must match even with two empty
            // channels between them.
            Assert.Equal(new[] { 20, 0, 0, 20 }, y.Select(c => Values(c).Length));
            Assert.Equal(Values(y[0]), Values(y[3]));
        }

        [Fact]
        public void PointsInAOneValueBand()
        {
            var id = _service.WriteFile("flat.tdms", new TdmsTestFile()
                .Add("/'G'/'Y'", null, Enumerable.Repeat(5.0, 100).ToArray()));
            // Every value lies on the band ymin = ymax = 5 and only points are drawn. All 100
            // points are expected back instead of the 20 that decimatex 10 would give.
            var (_, body) = _service.Post("QueryData", Body(id, null, new[] { "Y" }, new { decimatex = 10, ymin = 5, ymax = 5, showLines = false, showPoints = true }));
            Assert.Equal(100, Values(body["data"][0]["y"][0]).Length);
        }

        [Fact]
        public void IgnoringXIsPartOfTheCacheKey()
        {
            var id = _service.WriteFile("ignorex.tdms", new TdmsTestFile()
                .Add("/'G'/'X'", null, Enumerable.Range(0, 1000).Select(i => 2.0 * i).ToArray())
                .Add("/'G'/'Y'", null, Sevens));
            // Seeds whatever the service keeps for this file and these channels. The next post
            // differs only in ignoreXForDecimation and must not get this answer back.
            _service.Post("QueryData", Body(id, "X", new[] { "Y" }, new { decimatex = 10 }));
            var (_, body) = _service.Post("QueryData", Body(id, "X", new[] { "Y" }, new { decimatex = 10, ignoreXForDecimation = true }));
            Assert.Equal(new[] { 0.0, 6.0 }, Values(body["data"][0]["x"]).Take(2));
        }

        /// <summary>
        /// Reads a channel's numericData as doubles. A channel without numericData, such as an
        /// empty one, gives an empty array rather than null.
        /// </summary>
        internal static double[] Values(JToken channel) => channel["numericData"]?.Select(v => (double)v).ToArray() ?? new double[0];

        /// <summary>
        /// Builds a QueryData request with one xy pair, all in group G of file id. A null x sends a
        /// null xChannel. The window goes through unchanged, so it may be an anonymous object or a
        /// JObject.
        /// </summary>
        internal static object Body(string id, string x, string[] ys, object window) => new
        {
            channelSpecifications = new
            {
                xyChannels = new[]
                {
                    new
                    {
                        xChannel = x == null ? null : new { fileId = id, groupName = "G", channelName = x },
                        yChannels = ys.Select(y => new { fileId = id, groupName = "G", channelName = y }),
                        dataWindow = window,
                    },
                },
            },
        };
    }
}
