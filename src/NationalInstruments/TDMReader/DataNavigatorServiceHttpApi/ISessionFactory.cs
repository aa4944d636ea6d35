/*
 * Opens ODS connections to a named server with basic authentication and wraps each connection in a
 * session that reports its URL and deletes the connection when disposed.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Ods;

namespace NationalInstruments.TDMReader.DataNavigatorServiceHttpApi
{
    /// <summary>
    /// Opens sessions on a named DataFinder.
    /// </summary>
    public static class ISessionFactory
    {
        /// <summary>
        /// Opens an ODS connection with the user name and password (basic authentication), naming the
        /// DataFinder in the context variable "datafinder".
        /// </summary>
        public static ISession Create(string url, string userName, string password, string dataFinder)
        {
            var login = new ContextVariables();
            // The server name goes into the login context as a one-element string array.
            login.Variables.Add("datafinder", new ContextVariables.Types.ContextVariableValue { StringArray = new StringArray { Values = { dataFinder } } });
            // Encodes user:password as UTF-8 in Base64; the credentials are sent only on the
            // connect request.
            var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
            return new Session(new Uri(IFileHelperFactory.FileHelperImpl.Connect(url, login,
                request => request.Headers.Authorization = new AuthenticationHeaderValue("Basic", credentials))));
        }

        private sealed class Session : ISession
        {
            private readonly Uri _connection;

            public Session(Uri connection)
            {
                _connection = connection;
            }

            public Tuple<string, string> Url()
            {
                return Tuple.Create(_connection.Scheme, _connection.Authority + _connection.AbsolutePath);
            }

            public void Dispose()
            {
                // Each call sends a DELETE, so calling Dispose twice sends two.
                IFileHelperFactory.FileHelperImpl.Send(HttpMethod.Delete, _connection.AbsoluteUri, null).Dispose();
            }
        }
    }
}
