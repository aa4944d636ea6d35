using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xunit;

namespace TDMReader.Tests
{
    /// <summary>Every job through the service as a host joins it: HTTP through the gateway, bus messages on the bus.</summary>
    [Collection("Service")]
    public class ServiceTests
    {
        private readonly ServiceFixture _service;

        public ServiceTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public void GetGroups()
        {
            var id = _service.WriteFile("groups.tdms", new TdmsTestFile()
                .Add("/'Measured'/'Voltage'", null, new[] { 0.5, 1.5 })
                .Add("/'Other'/'Count'", null, new[] { 1, 2, 3 }));
            var (status, body) = _service.Get("GetGroups", "fileId=" + WebUtility.UrlEncode(id));
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(new[] { "Measured", "Other" }, body["names"].Select(n => (string)n));
        }
    }
}
