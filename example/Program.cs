/*
 * Hosts the reader service in a console process until Ctrl+C. It reads example.settings.json from
 * the executable's folder and puts the listener prefix, the service settings file and an API key
 * into static configuration. It then starts a file service and the dataFinder server object from
 * the same settings. MEF builds the service from TDMReader.dll with the shutdown event exported
 * into the container. All static settings are assigned before the service is composed.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Threading;
using NationalInstruments.Skyline.FileIngestion;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Auth;
using NationalInstruments.Skyline.SkylineUtilities.WebServices;
using Newtonsoft.Json.Linq;
using TDMReader.Stubs;

namespace TDMReader.Example
{
    /// <summary>
    /// Does the service host's part: loads the service from TDMReader.dll through MEF, points the gateway and the
    /// settings at their places, sets the API key, starts the file service and DataFinder stand-ins, and runs the
    /// service until Ctrl+C.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var directory = AppDomain.CurrentDomain.BaseDirectory;
            // The settings file must sit next to the executable, and every key read below must be
            // present in it.
            var settings = JObject.Parse(File.ReadAllText(Path.Combine(directory, "example.settings.json")));
            // CreateDirectory does nothing when the folder already exists, so a restart reuses it.
            Directory.CreateDirectory((string)settings["DataFinderFolder"]);
            HttpHandler.ListenerPrefix = (string)settings["ListenerPrefix"];
            ManagedServiceBase.SettingsFile = Path.Combine(directory, "TDMReader.settings.json");
            // Grants the configured key the actions listed in ApiKeyActions, read as a string
            // array.
            ApiKeyAuthHandler.ApiKeys[(string)settings["ApiKey"]] = settings["ApiKeyActions"].ToObject<string[]>();
            var shutdown = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                // Cancelling the default handling keeps the process alive, so the using blocks
                // below still dispose the service and both servers.
                e.Cancel = true;
                shutdown.Set();
            };
            using (new FileService((string)settings["FileServiceFolder"]))
            using (var dataFinder = new DataFinderStandIn(
                (string)settings["DataFinderFolder"],
                (int)settings["DataFinderPort"],
                (string)settings["DataFinderUserName"],
                (string)settings["DataFinderPassword"],
                (string)settings["DataFinderName"]))
            {
                // The catalog covers only TDMReader.dll, so a ManagedServiceBase export must come
                // from that assembly.
                var container = new CompositionContainer(new AssemblyCatalog(Path.Combine(directory, "TDMReader.dll")));
                // Parts that import a ManualResetEvent get this same instance.
                container.ComposeExportedValue(shutdown);
                // The service is disposed when the wait ends, before the dataFinder server and the
                // file service, which is the reverse of their start order.
                using (container.GetExportedValue<ManagedServiceBase>())
                {
                    Console.WriteLine("TDMReader on " + HttpHandler.ListenerPrefix + ", DataFinder stand-in on " + dataFinder.Url + "; Ctrl+C stops.");
                    // Blocks the main thread until the Ctrl+C handler sets the event.
                    shutdown.WaitOne();
                }
            }
        }
    }
}
