/*
 * Checks how QueryData's data window resolves sort keys that refer to channels by position. Both
 * tests reuse helpers from the filter and decimation tests to send three-sample channels and to
 * read back y values. The two tests show that a letter picks its own channel list: s picks
 * sortChannels, while y counts filter channels only when a filter is set.
 */
using System.Collections.Generic;
using Xunit;

namespace TDMReader.Tests
{
    /// <summary>The data window's sort keys through QueryData.</summary>
    [Collection("Service")]
    public class SortTests
    {
        private readonly ServiceFixture _service;

        public SortTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public void SortKeySPicksTheSortChannelAfterFilterChannels()
        {
            // Filter f0 > 0 keeps every row; sorting by s = 3, 1, 2 orders the rows as 1, 2, 0, so
            // a becomes 20, 30, 10.
            var data = FilterFunctionTests.QueryData(_service, new Dictionary<string, double[]> { ["a"] = new[] { 10.0, 20, 30 }, ["f"] = new[] { 1.0, 2, 3 }, ["s"] = new[] { 3.0, 1, 2 } },
                new[] { "a" }, new { filter = "f0 > 0", filterChannels = new[] { "f" }, sort = "s0", sortChannels = new[] { "s" } });
            Assert.Equal(new[] { 20.0, 30, 10 }, DecimationTests.Values(data["y"][0]));
        }

        [Fact]
        public void SortKeyYCountsFilterChannelsOnlyWithAFilter()
        {
            // Without a filter, f is not counted, so y1 is b = 3, 1, 2, and a is reordered to 20,
            // 30, 10.
            var data = FilterFunctionTests.QueryData(_service, new Dictionary<string, double[]> { ["a"] = new[] { 10.0, 20, 30 }, ["b"] = new[] { 3.0, 1, 2 }, ["f"] = new[] { 1.0, 2, 3 } },
                new[] { "a", "b" }, new { filterChannels = new[] { "f" }, sort = "y1" });
            Assert.Equal(new[] { 20.0, 30, 10 }, DecimationTests.Values(data["y"][0]));
        }
    }
}
