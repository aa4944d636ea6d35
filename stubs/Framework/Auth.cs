// Stand-in for the service framework's sign-in (NationalInstruments.Skyline.MessageBus.Auth and
// SkylineUtilities.Auth): API keys listed by the host, each with the actions it may use. A request
// with no key or an unknown key gets a result with no actions.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Skyline.MessageBus.Interfaces;

namespace NationalInstruments.Skyline.MessageBus.Auth
{
    public class AuthResult
    {
        public AuthResult(IReadOnlyList<string> policies)
        {
            Policies = policies;
        }

        /// <summary>The actions the request may use.</summary>
        public IReadOnlyList<string> Policies { get; }
    }

    public interface IAuthHandler
    {
        AuthResult Authenticate(string apiKey);
    }

    public class ApiKeyAuthHandler : IAuthHandler
    {
        private readonly ITraceLogger _traceLogger;

        public ApiKeyAuthHandler(ITraceLogger traceLogger)
        {
            _traceLogger = traceLogger;
        }

        /// <summary>API key to the actions it may use; filled by the host from its settings.</summary>
        public static ConcurrentDictionary<string, string[]> ApiKeys { get; } = new ConcurrentDictionary<string, string[]>();

        public AuthResult Authenticate(string apiKey)
        {
            string[] actions = null;
            if (apiKey != null)
            {
                ApiKeys.TryGetValue(apiKey, out actions);
            }

            return new AuthResult(actions ?? new string[0]);
        }
    }
}

namespace NationalInstruments.Skyline.SkylineUtilities.Auth
{
    public static class PolicyEvaluator
    {
        public static bool HasAction(string action, IEnumerable<string> policies) =>
            policies != null && policies.Contains(action, StringComparer.Ordinal);
    }
}
