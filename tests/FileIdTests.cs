/*
 * Checks how DecomposeFileIdUri sorts ids by service and splits them into Id and query parameters.
 * File and dfs URIs are classed as Unknown unless their static switch is on. The tests that flip a
 * switch restore it in finally. The assembly attribute turns off parallel runs for every test
 * class here, because these switches are shared by the whole process.
 */
using System;
using NationalInstruments.Skyline.TDMReader;
using Xunit;

// Several tests change process-wide settings of the service (such as DecomposeFileIdUri.AllowFileUris).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TDMReader.Tests
{
    public class FileIdTests
    {
        [Fact]
        public void PlainIdIsAFileServiceIdAndKeepsItsQuery()
        {
            // An id with no scheme goes to the file ingestion service. Id is the part before '?',
            // and the query is still parsed into QueryParameters.
            var id = new DecomposeFileIdUri("5e3a8c1f0b?dataPlugin=CSV");

            Assert.Equal(DecomposeFileIdUri.ServiceType.FileIngestionService, id.Service);
            Assert.Equal("5e3a8c1f0b", id.Id);
            Assert.Equal("CSV", id.QueryParameters["dataPlugin"]);
        }

        [Fact]
        public void FileUriIsHonouredOnlyWhenAllowed()
        {
            var saved = DecomposeFileIdUri.AllowFileUris;
            try
            {
                DecomposeFileIdUri.AllowFileUris = false;
                // With the switch off, a well-formed file URI is not refused with an error; it is
                // classed as Unknown.
                Assert.Equal(DecomposeFileIdUri.ServiceType.Unknown, new DecomposeFileIdUri("file:///data/run%201.tdms").Service);

                DecomposeFileIdUri.AllowFileUris = true;
                var id = new DecomposeFileIdUri("file:///data/run%201.tdms");
                Assert.Equal(DecomposeFileIdUri.ServiceType.FileSystemUri, id.Service);
                // Id is the unescaped local path: %20 becomes a space.
                Assert.Equal("/data/run 1.tdms", id.Id);
            }
            finally
            {
                DecomposeFileIdUri.AllowFileUris = saved;
            }
        }

        [Fact]
        public void DataFinderUriIsHonouredOnlyWhenAllowed()
        {
            var saved = DecomposeFileIdUri.AllowDataFinderServerUris;
            try
            {
                DecomposeFileIdUri.AllowDataFinderServerUris = false;
                Assert.Equal(DecomposeFileIdUri.ServiceType.Unknown, new DecomposeFileIdUri("dfs://localhost/?query=x").Service);

                DecomposeFileIdUri.AllowDataFinderServerUris = true;
                var id = new DecomposeFileIdUri("dfs://localhost/?query=x");
                Assert.Equal(DecomposeFileIdUri.ServiceType.DataFinderServerUri, id.Service);
                // For a dfs URI, Id is the host, and the query string's values are kept under
                // DataFinderQueryParameterQuery.
                Assert.Equal("localhost", id.Id);
                Assert.Equal("x", id.QueryParameters[DecomposeFileIdUri.DataFinderQueryParameterQuery]);
            }
            finally
            {
                DecomposeFileIdUri.AllowDataFinderServerUris = saved;
            }
        }
    }
}
