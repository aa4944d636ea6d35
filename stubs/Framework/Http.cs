// Stand-in for the service framework's HTTP gateway (NationalInstruments.Skyline.SkylineUtilities
// .WebServices and .Http, SkylineMessageLibrary.HttpMessages): an HttpListener on the loopback URL
// the host sets in HttpHandler.ListenerPrefix.
//   GET  /{Method}?name=value      calls a method of the handed-in interface, binding parameters by name;
//   POST /{Method}                 binds the JSON body to the [HttpRequestData] parameter;
//   POST /messages/{MessageName}   puts the JSON body on the bus as that work message and answers
//                                  with the response message's JSON.
// The API key comes from the request header X-API-Key.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Auth;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace NationalInstruments.Skyline.SkylineUtilities.WebServices
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class HttpResponseDataAttribute : Attribute
    {
        public HttpResponseDataAttribute(HttpStatusCode statusCode)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class HttpRequestDataAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class HttpAuthAttribute : Attribute
    {
    }

    public class HttpRequestVariables
    {
        public Dictionary<string, string> Variables { get; } = new Dictionary<string, string>();
    }

    public interface IHttpRequest
    {
        HttpRequestVariables Data { get; }
        AuthResult AuthResult { get; }
        void SendResponse(HttpResponse response);
        void ResetRequestTimeout();
    }

    public class HttpError
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("args")]
        public List<string> Args { get; set; }
    }

    public class HttpResponse
    {
        internal static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() }
        };

        internal HttpResponse(HttpStatusCode statusCode, string body)
        {
            StatusCode = statusCode;
            Body = body;
        }

        public HttpResponse(Error error)
            : this(error?.Code?.HttpStatusCode ?? HttpStatusCode.InternalServerError, ErrorJson(error))
        {
        }

        public HttpStatusCode StatusCode { get; }
        public string Body { get; }

        public static HttpResponse Json(HttpStatusCode statusCode, object value) =>
            new HttpResponse(statusCode, JsonConvert.SerializeObject(value, JsonSettings));

        internal static string ErrorJson(Error error) => JsonConvert.SerializeObject(
            new HttpError { Name = error?.Name, Code = error?.Code?.NumericCode ?? 0, Message = error?.Message, Args = error?.Args },
            JsonSettings);
    }

    public class HttpHandler : IDisposable
    {
        private readonly Dictionary<Type, object> _targets;
        private readonly IAuthHandler _authHandler;
        private readonly HttpListener _listener;

        public HttpHandler(MessageService messageService, MessageSubscriber workSubscriber, MessageSubscriber instanceSubscriber, Dictionary<Type, object> targets)
        {
            _targets = targets;
            _authHandler = workSubscriber?.AuthHandler ?? new ApiKeyAuthHandler(null);
            if (ListenerPrefix != null)
            {
                _listener = new HttpListener();
                _listener.Prefixes.Add(ListenerPrefix);
                _listener.Start();
                Task.Run(Listen);
            }
        }

        /// <summary>The loopback URL to listen on, such as http://127.0.0.1:8080/; set by the host.</summary>
        public static string ListenerPrefix { get; set; }

        /// <summary>How long a message put on the bus through HTTP waits for its response.</summary>
        public static int MessageTimeoutMs { get; set; } = 300000;

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }

                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            HttpResponse response;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                var apiKey = context.Request.Headers["X-API-Key"];
                var path = context.Request.Url.AbsolutePath.Trim('/');
                response = path.StartsWith("messages/", StringComparison.OrdinalIgnoreCase)
                    ? PublishMessage(path.Substring("messages/".Length), apiKey, body)
                    : Call(path, context.Request.QueryString, apiKey, body);
            }
            catch (Exception e)
            {
                response = InternalError(e);
            }

            var bytes = Encoding.UTF8.GetBytes(response.Body ?? string.Empty);
            context.Response.StatusCode = (int)response.StatusCode;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.KeepAlive = false;   // a connection per request: under Mono a kept one can go stale between calls
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static HttpResponse InternalError(Exception e) =>
            new HttpResponse(new Error(MessageBus.Errors.SkylineErrorCodes.InternalServiceError) { Info = e.ToString() });

        private HttpResponse PublishMessage(string messageName, string apiKey, string body)
        {
            var header = new MessageHeader { MessageName = messageName, ApiKey = apiKey, CorrelationId = Guid.NewGuid().ToString() };
            var answer = MessageService.SendAndWait(new GenericMessage(header, Encoding.UTF8.GetBytes(body)), MessageTimeoutMs);
            if (answer == null)
            {
                return new HttpResponse(new Error(WebServicesErrorCodes.NotFound));
            }

            return answer.HasError
                ? new HttpResponse(answer.Error)
                : new HttpResponse(HttpStatusCode.OK, Encoding.UTF8.GetString(answer.Body));
        }

        private HttpResponse Call(string methodName, System.Collections.Specialized.NameValueCollection query, string apiKey, string body)
        {
            foreach (var target in _targets)
            {
                var method = target.Key.GetMethods().FirstOrDefault(m => string.Equals(m.Name, methodName, StringComparison.OrdinalIgnoreCase));
                if (method == null)
                {
                    continue;
                }

                var request = new ListenerRequest(_authHandler.Authenticate(apiKey));
                if (apiKey != null)
                {
                    request.Data.Variables["API_KEY"] = apiKey;
                }

                var parameters = method.GetParameters();
                var arguments = new object[parameters.Length];
                for (var i = 0; i < parameters.Length; i++)
                {
                    var parameter = parameters[i];
                    if (parameter.ParameterType == typeof(IHttpRequest))
                    {
                        arguments[i] = request;
                    }
                    else if (parameter.GetCustomAttribute<HttpRequestDataAttribute>() != null)
                    {
                        try
                        {
                            arguments[i] = JsonConvert.DeserializeObject(body, parameter.ParameterType);
                        }
                        catch (JsonException e)
                        {
                            return new HttpResponse(new Error(BadRequest, e.Message));
                        }
                    }
                    else if (query[parameter.Name] != null)
                    {
                        try
                        {
                            arguments[i] = TypeDescriptor.GetConverter(parameter.ParameterType).ConvertFromInvariantString(query[parameter.Name]);
                        }
                        catch (Exception e)
                        {
                            return new HttpResponse(new Error(BadRequest, e.Message));
                        }
                    }
                    else if (parameter.HasDefaultValue)
                    {
                        arguments[i] = parameter.DefaultValue;
                    }
                }

                object result;
                try
                {
                    result = method.Invoke(target.Value, arguments);
                }
                catch (TargetInvocationException e)
                {
                    return InternalError(e.InnerException);
                }

                if (result != null)
                {
                    var status = method.GetCustomAttribute<HttpResponseDataAttribute>()?.StatusCode ?? HttpStatusCode.OK;
                    return HttpResponse.Json(status, result);
                }

                return request.Response ?? InternalError(new InvalidOperationException(methodName + " sent no response."));
            }

            return new HttpResponse(new Error(WebServicesErrorCodes.NotFound));
        }

        private static readonly ErrorCode BadRequest = ErrorCode.Register("WebServices", "BadRequest", "Bad request: {0}", HttpStatusCode.BadRequest, -251044);

        public void Dispose()
        {
            _listener?.Close();
        }

        private sealed class ListenerRequest : IHttpRequest
        {
            public ListenerRequest(AuthResult authResult)
            {
                AuthResult = authResult;
            }

            public HttpRequestVariables Data { get; } = new HttpRequestVariables();
            public AuthResult AuthResult { get; }
            public HttpResponse Response { get; private set; }

            public void SendResponse(HttpResponse response)
            {
                if (Response == null)
                {
                    Response = response;
                }
            }

            public void ResetRequestTimeout()
            {
            }
        }
    }

    public class HttpHandler<T> : HttpHandler
    {
        public HttpHandler(MessageService messageService, MessageSubscriber workSubscriber, MessageSubscriber instanceSubscriber, T target)
            : base(messageService, workSubscriber, instanceSubscriber, new Dictionary<Type, object> { { typeof(T), target } })
        {
        }
    }
}

namespace NationalInstruments.Skyline.SkylineMessageLibrary.HttpMessages
{
    public class HttpRequest
    {
        public HttpRequest(GenericMessage message)
        {
            Message = message;
        }

        public GenericMessage Message { get; }
    }

    public class HttpResponse
    {
    }
}

namespace NationalInstruments.Skyline.SkylineUtilities.Http
{
    public static class HttpUtility
    {
        public static SkylineMessageLibrary.HttpMessages.HttpResponse CreateHttpResponse(SkylineMessageLibrary.HttpMessages.HttpRequest request) =>
            new SkylineMessageLibrary.HttpMessages.HttpResponse();
    }

    public class Operation
    {
        [JsonProperty("available")]
        public bool Available { get; set; }

        [JsonProperty("version")]
        public int Version { get; set; }
    }

    public abstract class OperationMap
    {
        [JsonProperty("operations")]
        public abstract Dictionary<string, Operation> Operations { get; set; }
    }
}

namespace NationalInstruments.Skyline.SkylineMessageLibrary
{
    /// <summary>Placeholder: the namespace is imported by the HTTP interface.</summary>
    public static class NamespaceMarker
    {
    }
}

namespace NationalInstruments.Skyline.MessageLibrary
{
    /// <summary>Placeholder: the namespace is imported (as the alias Skyline) by the HTTP models.</summary>
    public static class NamespaceMarker
    {
    }
}
