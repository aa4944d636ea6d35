/*
 * Checks two limits through the running service: a skip beyond the group count and the maximum
 * number of unique values. Each test writes its own small TDMS file into the shared fixture's
 * folder and calls the service over HTTP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using NationalInstruments.Skyline.TDMReader;
using Xunit;

namespace TDMReader.Tests
{
    /// <summary>Limits on names and values: skip past the end, the unique-values maximum.</summary>
    [Collection("Service")]
    public class LimitsTests
    {
        private readonly ServiceFixture _service;

        public LimitsTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public void SkipPastTheEndAnswersNoNames()
        {
            var id = _service.WriteFile("skip.tdms", new TdmsTestFile().Add("/'g'/'a'", null, new[] { 1.0 }));
            // The file has only one group, so skip=5 passes the end; the service is expected to
            // answer OK with an empty list rather than an error.
            var (status, body) = _service.Get("GetGroups", "fileId=" + WebUtility.UrlEncode(id) + "&skip=5");
            // The body goes into the assertion message, so a failed request shows the service's
            // error.
            Assert.True(HttpStatusCode.OK == status, body?.ToString());
            Assert.Empty(body["names"]);
        }

        [Fact]
        public void UniqueValuesStopAtTheMaximumAndTakeAllWithoutOne()
        {
            var id = _service.WriteFile("unique.tdms", new TdmsTestFile().Add("/'g'/'a'", null, new[] { 3.0, 1, 2, 3, 1 }));
            var channel = new { fileId = id, groupName = "g", channelName = "a" };
            var (status, body) = _service.Post("QueryUniqueValues", new { channelSpecifications = new[] { channel }, maxNumberOfUniqueValues = 2 });
            Assert.True(HttpStatusCode.OK == status, body?.ToString());
            // The five values 3, 1, 2, 3, 1 have three distinct values, so a maximum of 2 must cut
            // the answer to two.
            Assert.Equal(2, body["uniqueValues"][0]["numericData"].Count());
            (status, body) = _service.Post("QueryUniqueValues", new { channelSpecifications = new[] { channel } });
            // Without maxNumberOfUniqueValues all three distinct values come back, in ascending
            // order: 1, 2, 3.
            Assert.Equal(new[] { 1.0, 2, 3 }, body["uniqueValues"][0]["numericData"].Select(v => (double)v));
        }
    }
}
