/*
 * Gathers the caller's user name and API key, either from an HTTP request's server variables or
 * from explicit values. An empty string is treated as absent, leaving the matching property null.
 */
using NationalInstruments.Skyline.SkylineUtilities.WebServices;

namespace NationalInstruments.Skyline.TDMReader
{
    public class HttpAuthentication
    {
        public IHttpRequest Request { get; private set; }
        /// <summary>
        /// Reads the REMOTE_USER and API_KEY variables from the request. Either one may be missing
        /// without error, and the request itself is kept on the result.
        /// </summary>
        public static HttpAuthentication Create(IHttpRequest request)
        {
            var authentication = new HttpAuthentication
            {
                Request = request
            };
            if (request.Data.Variables.TryGetValue("REMOTE_USER", out var value))
            {
                if (!(string.IsNullOrEmpty(value)))
                {
                    authentication.UserName = value;
                }
            }

            if (request.Data.Variables.TryGetValue("API_KEY", out var apiKey))
            {
                if (!(string.IsNullOrEmpty(apiKey)))
                {
                    authentication.ApiKey = apiKey;
                }
            }

            return authentication;
        }

        /// <summary>
        /// Builds credentials without a request, so Request stays null here.
        /// </summary>
        public static HttpAuthentication Create(string user, string apiKey)
        {
            var authentication = new HttpAuthentication();
            if (!string.IsNullOrEmpty(user))
            {
                authentication.UserName = user;
            }

            if (!string.IsNullOrEmpty(apiKey))
            {
                authentication.ApiKey = apiKey;
            }

            return authentication;
        }

        public string UserName { get; private set; }
        public string ApiKey { get; private set; }

        /// <summary>
        /// A shared instance with every property null. The private setters mean outside code cannot
        /// change it.
        /// </summary>
        public static readonly HttpAuthentication Empty = new HttpAuthentication();
    }
}
