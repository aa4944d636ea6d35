using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NationalInstruments.Skyline.FileIngestion;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Auth;
using NationalInstruments.Skyline.SkylineUtilities.WebServices;
using NationalInstruments.Skyline.TDMReader;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TDMReader.Tests
{
    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }

    /// <summary>
    /// The service as a host joins it: created through MEF from TDMReader.dll with the shipped settings file, the
    /// gateway on a loopback port, one API key, and the file service stand-in over a temp folder.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        public const string ApiKey = "test-key";
        private static readonly HttpClient Http = new HttpClient();
        private readonly List<IDisposable> _services = new List<IDisposable>();

        public ServiceFixture()
        {
            Folder = Path.Combine(Path.GetTempPath(), "tdmreader_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("SKYLINE_APPDATA", Path.Combine(Folder, "appdata"));
            ApiKeyAuthHandler.ApiKeys[ApiKey] = new[] { "tdms:ReadMetadata", "tdms:QueryData" };
            _services.Add(new FileService(Folder));
            Prefix = Start();
        }

        /// <summary>The folder that holds the test files and the file service's files/.</summary>
        public string Folder { get; }

        /// <summary>The gateway of the service started with the shipped settings.</summary>
        public string Prefix { get; }

        /// <summary>
        /// Starts another service with the shipped settings file changed by the given keys of section TDMReader, and
        /// returns its gateway prefix. Its bus queue is the same as the first one's, so reach it only over HTTP.
        /// </summary>
        public string Start(Dictionary<string, object> settings = null)
        {
            var shipped = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TDMReader.settings.json")));
            foreach (var setting in settings ?? new Dictionary<string, object>())
            {
                shipped["TDMReader"][setting.Key] = JToken.FromObject(setting.Value);
            }

            ManagedServiceBase.SettingsFile = Path.Combine(Folder, "settings_" + _services.Count + ".json");
            File.WriteAllText(ManagedServiceBase.SettingsFile, shipped.ToString());
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            HttpHandler.ListenerPrefix = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            var container = new CompositionContainer(new AssemblyCatalog(typeof(TDMReaderService).Assembly));
            container.ComposeExportedValue(new ManualResetEvent(false));
            _services.Add(container.GetExportedValue<ManagedServiceBase>());
            return HttpHandler.ListenerPrefix;
        }

        /// <summary>Writes a TDMS file into the folder and returns its file:/// id.</summary>
        public string WriteFile(string name, TdmsTestFile file)
        {
            var path = Path.Combine(Folder, name);
            file.Write(path);
            return new Uri(path).AbsoluteUri;
        }

        /// <summary>Puts a TDMS file into the file service under the given plain id.</summary>
        public string AddToFileService(string id, string name, TdmsTestFile file)
        {
            Directory.CreateDirectory(Path.Combine(Folder, "files", id));
            file.Write(Path.Combine(Folder, "files", id, name));
            return id;
        }

        /// <summary>GET /{method}?{query} with the API key.</summary>
        public (HttpStatusCode Status, JToken Body) Get(string method, string query = null, string prefix = null, string apiKey = ApiKey) =>
            Send(HttpMethod.Get, (prefix ?? Prefix) + method + (query == null ? string.Empty : "?" + query), null, apiKey);

        /// <summary>POST /{path} with a JSON body and the API key; path is a method name or messages/{MessageName}.</summary>
        public (HttpStatusCode Status, JToken Body) Post(string path, object body, string prefix = null, string apiKey = ApiKey) =>
            Send(HttpMethod.Post, (prefix ?? Prefix) + path, JsonConvert.SerializeObject(body), apiKey);

        private static (HttpStatusCode, JToken) Send(HttpMethod method, string url, string body, string apiKey)
        {
            using (var request = new HttpRequestMessage(method, url))
            {
                if (apiKey != null)
                {
                    request.Headers.Add("X-API-Key", apiKey);
                }

                if (body != null)
                {
                    request.Content = new StringContent(body, Encoding.UTF8, "application/json");
                }

                using (var response = Http.SendAsync(request).Result)
                {
                    var text = response.Content.ReadAsStringAsync().Result;
                    return (response.StatusCode, string.IsNullOrEmpty(text) ? null : JToken.Parse(text));
                }
            }
        }

        public void Dispose()
        {
            _services.ForEach(s => s.Dispose());
            Directory.Delete(Folder, true);
        }
    }
}
