using System;

namespace NationalInstruments.TDMReader.DataNavigatorServiceHttpApi
{
    /// <summary>
    /// Opens sessions on a named DataFinder.
    /// </summary>
    public static class ISessionFactory
    {
        public static ISession Create(string url, string userName, string password, string dataFinder)
        {
            throw new NotImplementedException();
        }
    }
}
