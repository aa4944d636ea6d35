// Stand-in for the service framework's host side (NationalInstruments.Skyline.MessageBus and
// friends): the managed service base that builds the bus objects and hands the service its
// configuration sections read from a JSON settings file, the trace logger, configuration helpers
// and path constants.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using NationalInstruments.Skyline.SkylineMessageLibrary.ConfigurationMessages;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.Skyline.MessageBus
{
    public class ManagedServiceBuilder
    {
        public ManagedServiceBuilder(string serviceName)
        {
            ServiceName = serviceName;
        }

        public string ServiceName { get; }
        public string InstanceName { get; set; }
        public MessageSubscriberBuilder InstanceSubscriberBuilder { get; set; }
        public MessageSubscriberBuilder WorkSubscriberBuilder { get; set; }
        public bool NoConfigurationRequest { get; set; }
        public List<string> ConfigurationSections { get; set; } = new List<string>();
    }

    public abstract class ManagedServiceBase : IDisposable
    {
        private readonly ManagedServiceBuilder _builder;

        protected ManagedServiceBase(ManagedServiceBuilder builder, ManualResetEvent shutdownEvent)
        {
            _builder = builder;
            ServiceName = builder.ServiceName;
            ShutdownEvent = shutdownEvent;
            TraceLogger = new ConsoleTraceLogger(builder.ServiceName);
            var instanceBuilder = builder.InstanceSubscriberBuilder ?? new MessageSubscriberBuilder(GetFullName(ServiceName, builder.InstanceName ?? GetUniqueInstanceName()));
            MessageService = new MessageService(instanceBuilder.QueueName);
            InstanceSubscriber = instanceBuilder.Build(TraceLogger);
            WorkSubscriber = (builder.WorkSubscriberBuilder ?? new MessageSubscriberBuilder(ServiceName)).Build(TraceLogger);
        }

        /// <summary>The JSON settings file whose sections are handed to <see cref="TrySetConfiguration"/>; set by the host.</summary>
        public static string SettingsFile { get; set; }

        public string ServiceName { get; }
        public ManualResetEvent ShutdownEvent { get; }
        public MessageService MessageService { get; }
        protected ITraceLogger TraceLogger { get; }
        protected MessageSubscriber WorkSubscriber { get; }
        public MessageSubscriber InstanceSubscriber { get; }

        public static string GetFullName(string name, string configurationName) =>
            string.IsNullOrEmpty(configurationName) ? name : name + "." + configurationName;

        protected static string GetUniqueInstanceName() => Environment.MachineName + "_" + Guid.NewGuid().ToString("N");

        protected void RegisterWorkSubscriberCallback(Type messageType, Action<GenericMessage> callback) =>
            WorkSubscriber.RegisterMessageNameCallback(messageType.Name, callback);

        protected void Initialize()
        {
            if (_builder.NoConfigurationRequest)
            {
                return;
            }

            var settings = SettingsFile != null && File.Exists(SettingsFile) ? JObject.Parse(File.ReadAllText(SettingsFile)) : new JObject();
            var sections = _builder.ConfigurationSections
                .Where(name => settings[name] is JObject)
                .Select(name => new SectionKeyValues(name, ((JObject)settings[name]).Properties().ToDictionary(p => p.Name, p => p.Value.ToString())))
                .ToList();
            var error = TrySetConfiguration(sections);
            if (error != null)
            {
                TraceLogger.Error("Configuration refused: " + error);
            }
        }

        protected virtual Error TrySetConfiguration(List<SectionKeyValues> sections) => null;

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                WorkSubscriber.Dispose();
                InstanceSubscriber.Dispose();
                MessageService.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

namespace NationalInstruments.Skyline.MessageBus.Interfaces
{
    public class TracePoint
    {
        internal TracePoint(string name, bool isEnabled)
        {
            Name = name;
            IsEnabled = isEnabled;
        }

        public string Name { get; }
        public bool IsEnabled { get; }
    }

    public interface ITraceLogger
    {
        TracePoint MakeTracePoint(string name);
        void Log(TracePoint tracePoint, string message);
        void Log(TracePoint tracePoint, string format, params object[] args);
        void Error(string message);
    }

    /// <summary>Writes the trace points named in the environment variable SKYLINE_TRACE ("*" for all) to the console.</summary>
    public class ConsoleTraceLogger : ITraceLogger
    {
        private readonly string _source;

        public ConsoleTraceLogger(string source)
        {
            _source = source;
        }

        public TracePoint MakeTracePoint(string name)
        {
            var enabled = (Environment.GetEnvironmentVariable("SKYLINE_TRACE") ?? string.Empty).Split(',').Any(n => n == "*" || n == name);
            return new TracePoint(name, enabled);
        }

        public void Log(TracePoint tracePoint, string message)
        {
            if (tracePoint != null && tracePoint.IsEnabled)
            {
                Console.WriteLine(_source + " [" + tracePoint.Name + "] " + message);
            }
        }

        public void Log(TracePoint tracePoint, string format, params object[] args) =>
            Log(tracePoint, args == null || args.Length == 0 ? format : string.Format(format, args));

        public void Error(string message) => Console.Error.WriteLine(_source + " [Error] " + message);
    }
}

namespace NationalInstruments.Skyline.SkylineMessageLibrary.ConfigurationMessages
{
    public class SectionKeyValues
    {
        public SectionKeyValues(string section, Dictionary<string, string> keyValues)
        {
            Section = section;
            KeyValues = keyValues;
        }

        public string Section { get; }
        public Dictionary<string, string> KeyValues { get; }
    }
}

namespace NationalInstruments.Skyline.SkylineUtilities
{
    public static class ConfigurationManagerService
    {
        public static Dictionary<string, string> GetSection(List<SectionKeyValues> sections, string sectionName) =>
            sections?.FirstOrDefault(s => s.Section == sectionName)?.KeyValues ?? new Dictionary<string, string>();

        public static string GetValue(Dictionary<string, string> section, string key, string defaultValue) =>
            section != null && section.TryGetValue(key, out var value) ? value : defaultValue;
    }

    public static class SkylinePathConstants
    {
        /// <summary>The environment variable SKYLINE_APPDATA, else a folder under the system temp folder.</summary>
        public static string ApplicationDataDirectory =>
            Environment.GetEnvironmentVariable("SKYLINE_APPDATA") ?? Path.Combine(Path.GetTempPath(), "Skyline");
    }

    public static class SkylineEnvironmentConstants
    {
        /// <summary>The name of the environment variable holding the service group.</summary>
        public const string ServiceGroupName = "SKYLINE_SERVICE_GROUP";
    }

    public static class PathUtilities
    {
        public static void CreateDirectory(string path) => Directory.CreateDirectory(path);
    }
}
