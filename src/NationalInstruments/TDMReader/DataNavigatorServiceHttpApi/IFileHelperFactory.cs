using System;
using System.Collections.Generic;
using NationalInstruments.Skyline.TDMReader.USI;
using Ods;

namespace NationalInstruments.TDMReader.DataNavigatorServiceHttpApi
{
    /// <summary>
    /// Creates the helpers that read files from a DataFinder through its ASAM ODS HTTP API.
    /// </summary>
    public static class IFileHelperFactory
    {
        public static IFileHelper CreateTrustedLocal(string baseUrl, string userName, string apiKey)
        {
            throw new NotImplementedException();
        }

        public static IFileHelper CreateWithSession(string serverAndPort, string protocol)
        {
            throw new NotImplementedException();
        }

        public sealed class FileHelperImpl
        {
            public static tUsiTime GetTime_(string odsDate)
            {
                throw new NotImplementedException();
            }
        }
    }
}
