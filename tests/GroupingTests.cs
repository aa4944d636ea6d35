/*
 * Each test writes a one-group file through the shared service, posts QueryData with grouping
 * settings in the window, and checks the y values of each returned data group.
 */
using System;
using System.Linq;
using Xunit;

namespace TDMReader.Tests
{
    /// <summary>Grouping rules through the service's HTTP QueryData.</summary>
    [Collection("Service")]
    public class GroupingTests
    {
        private readonly ServiceFixture _service;

        public GroupingTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public void MaxGroupsToReturn()
        {
            var id = _service.WriteFile("stride.tdms", new TdmsTestFile()
                .Add("/'G'/'A'", null, Enumerable.Range(0, 10).Select(i => (double)i).ToArray()));
            // A stride of 2 over 10 values would make five groups; maxGroupsToReturn keeps the
            // first two, {0, 1} and {2, 3}.
            var (_, body) = _service.Post("QueryData", DecimationTests.Body(id, null, new[] { "A" }, new { groupStride = 2, maxGroupsToReturn = 2 }));
            Assert.Equal(new[] { new[] { 0.0, 1 }, new[] { 2.0, 3 } }, body["data"].Select(g => DecimationTests.Values(g["y"][0])));
        }

        [Fact]
        public void GroupByWithAStride()
        {
            var id = _service.WriteFile("groupby.tdms", new TdmsTestFile()
                .Add("/'G'/'A'", null, new[] { 1.0, 1, 2, 2, 3, 3 }));
            // Groups are cut by the value of y0, so each run of equal values, 1, 2 and 3, becomes
            // its own group.
            var (_, body) = _service.Post("QueryData", DecimationTests.Body(id, null, new[] { "A" }, new { groupBy = "y0", groupStride = 1 }));
            Assert.Equal(new[] { new[] { 1.0, 1 }, new[] { 2.0, 2 }, new[] { 3.0, 3 } }, body["data"].Select(g => DecimationTests.Values(g["y"][0])));
        }

        [Fact]
        public void TimeChannelFirst()
        {
            var id = _service.WriteFile("timefirst.tdms", new TdmsTestFile()
                .Add("/'G'/'T'", null, Enumerable.Range(0, 4).Select(i => TdmsTestFile.Time(DecimationTests.Start.AddSeconds(i))).ToArray())
                .Add("/'G'/'A'", null, new[] { 0.0, 1, 2, 3 }));
            // With the time channel first among the y channels, the second group of a stride-2
            // grouping holds indexes 2 and 3, returned as strings Start + 2 s and Start + 3 s.
            var (_, body) = _service.Post("QueryData", DecimationTests.Body(id, null, new[] { "T", "A" }, new { groupStride = 2 }));
            Assert.Equal(new[] { DecimationTests.Start.AddSeconds(2), DecimationTests.Start.AddSeconds(3) }, body["data"][1]["y"][0]["stringData"].Select(t => (DateTime)t));
        }
    }
}
