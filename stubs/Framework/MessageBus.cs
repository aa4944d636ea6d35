// Stand-in for the service framework's message bus (NationalInstruments.Skyline.MessageBus): an
// in-process bus. A message is named by its class name and carries a JSON body; each subscriber
// owns a queue served in order by its consumer threads.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using NationalInstruments.Skyline.MessageBus.Auth;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using Newtonsoft.Json;

namespace NationalInstruments.Skyline.MessageBus
{
    public interface IRoutingSource
    {
        MessageHeader Header { get; }
    }

    public class MessageHeader
    {
        public string MessageName { get; set; }
        public string CorrelationId { get; set; }
        /// <summary>The queue that answers and routed messages for this message go to.</summary>
        public string ReplyTo { get; set; }
        /// <summary>The queue a routed message is delivered to.</summary>
        public string Destination { get; set; }
        public string ApiKey { get; set; }
        public string UserName { get; set; }

        public string User() => UserName;

        public MessageHeader Copy() => (MessageHeader)MemberwiseClone();
    }

    /// <summary>Base of the typed messages; the body is the JSON of the derived class.</summary>
    public abstract class Message : IRoutingSource
    {
        [JsonIgnore]
        public MessageHeader Header { get; set; } = new MessageHeader();
    }

    public abstract class RoutedMessage : Message
    {
        protected RoutedMessage()
        {
        }

        protected RoutedMessage(IRoutingSource source)
        {
            Header.Destination = source?.Header?.ReplyTo;
            Header.CorrelationId = source?.Header?.CorrelationId;
        }
    }

    public abstract class ResponseMessage : RoutedMessage
    {
        protected ResponseMessage()
        {
        }

        protected ResponseMessage(IRoutingSource source) : base(source)
        {
        }

        protected ResponseMessage(IRoutingSource source, Error error) : base(source)
        {
            Error = error;
        }

        [JsonIgnore]
        public Error Error { get; set; }
    }

    public class GenericMessage : IRoutingSource
    {
        public GenericMessage(MessageHeader header, byte[] body)
        {
            Header = header;
            Body = body;
        }

        public MessageHeader Header { get; }
        public byte[] Body { get; }
        public Error Error { get; set; }
        public bool HasError => Error != null;
        public AuthResult AuthResult { get; set; }

        /// <summary>Reads the body as the typed message it was published as.</summary>
        public T ConvertTo<T>() where T : Message
        {
            var message = JsonConvert.DeserializeObject<T>(Body == null ? "{}" : Encoding.UTF8.GetString(Body));
            message.Header = Header;
            return message;
        }
    }

    public class GenericResponse : GenericMessage
    {
        public GenericResponse(MessageHeader header, byte[] body) : base(header, body)
        {
        }
    }

    public class MessageService : IDisposable
    {
        private static readonly ConcurrentDictionary<string, MessageSubscriber> Queues = new ConcurrentDictionary<string, MessageSubscriber>();
        private static readonly ConcurrentDictionary<string, TaskCompletionSourceSlim> Waiting = new ConcurrentDictionary<string, TaskCompletionSourceSlim>();

        public MessageService(string replyQueue)
        {
            ReplyQueue = replyQueue;
        }

        /// <summary>The instance queue of the service publishing through this object.</summary>
        public string ReplyQueue { get; }

        internal static void AddQueue(MessageSubscriber subscriber) => Queues[subscriber.QueueName] = subscriber;

        internal static void RemoveQueue(MessageSubscriber subscriber) => ((ICollection<KeyValuePair<string, MessageSubscriber>>)Queues).Remove(new KeyValuePair<string, MessageSubscriber>(subscriber.QueueName, subscriber));

        /// <summary>Publishes and waits for the correlated response; null when none arrives in time.</summary>
        public GenericResponse PublishSynchronousMessage(Message message, int timeoutMs)
        {
            return SendAndWait(ToGeneric(message, Guid.NewGuid().ToString()), timeoutMs);
        }

        internal static GenericResponse SendAndWait(GenericMessage generic, int timeoutMs)
        {
            var waiter = new TaskCompletionSourceSlim();
            Waiting[generic.Header.CorrelationId] = waiter;
            try
            {
                if (!Deliver(generic))
                {
                    return null;
                }

                return waiter.Wait(timeoutMs);
            }
            finally
            {
                Waiting.TryRemove(generic.Header.CorrelationId, out _);
            }
        }

        /// <summary>Publishes a message to the queue of its destination (or to whoever handles its name) without waiting.</summary>
        public void PublishRoutedMessage(Message message, bool persistent)
        {
            Deliver(ToGeneric(message, message.Header.CorrelationId ?? Guid.NewGuid().ToString()));
        }

        public void PublishResponse(ResponseMessage response)
        {
            var generic = ToGeneric(response, response.Header.CorrelationId);
            var answer = new GenericResponse(generic.Header, generic.Body) { Error = response.Error };
            if (answer.Header.CorrelationId != null && Waiting.TryGetValue(answer.Header.CorrelationId, out var waiter))
            {
                waiter.Set(answer);
                return;
            }

            Deliver(answer);
        }

        private GenericMessage ToGeneric(Message message, string correlationId)
        {
            var header = message.Header.Copy();
            header.MessageName = message.GetType().Name;
            header.CorrelationId = correlationId;
            header.ReplyTo = ReplyQueue;
            // Serialising copies the body, so a caller may reuse its buffers after publishing.
            return new GenericMessage(header, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message)));
        }

        private static bool Deliver(GenericMessage message)
        {
            MessageSubscriber target = null;
            if (message.Header.Destination != null)
            {
                Queues.TryGetValue(message.Header.Destination, out target);
            }
            else
            {
                target = Queues.Values.FirstOrDefault(q => q.Handles(message.Header.MessageName));
            }

            return target != null && target.Enqueue(message);
        }

        public void Dispose()
        {
        }

        private sealed class TaskCompletionSourceSlim
        {
            private readonly ManualResetEventSlim _done = new ManualResetEventSlim();
            private GenericResponse _response;

            public void Set(GenericResponse response)
            {
                _response = response;
                _done.Set();
            }

            public GenericResponse Wait(int timeoutMs) => _done.Wait(timeoutMs) ? _response : null;
        }
    }

    public class MessageSubscriber : IDisposable
    {
        private readonly ConcurrentDictionary<string, Action<GenericMessage>> _callbacks = new ConcurrentDictionary<string, Action<GenericMessage>>();
        private readonly BlockingCollection<GenericMessage> _queue = new BlockingCollection<GenericMessage>();
        private readonly IAuthHandler _authHandler;
        private readonly ITraceLogger _traceLogger;

        internal MessageSubscriber(string queueName, int consumers, IAuthHandler authHandler, ITraceLogger traceLogger)
        {
            QueueName = queueName;
            _authHandler = authHandler;
            _traceLogger = traceLogger;
            for (var i = 0; i < Math.Max(1, consumers); i++)
            {
                new Thread(Consume) { IsBackground = true, Name = queueName }.Start();
            }

            MessageService.AddQueue(this);
        }

        public string QueueName { get; }

        internal IAuthHandler AuthHandler => _authHandler;

        public void RegisterMessageNameCallback(string messageName, Action<GenericMessage> callback) => _callbacks[messageName] = callback;

        internal bool Handles(string messageName) => _callbacks.ContainsKey(messageName);

        internal bool Enqueue(GenericMessage message)
        {
            if (!Handles(message.Header.MessageName) || _queue.IsAddingCompleted)
            {
                return false;
            }

            message.AuthResult = _authHandler?.Authenticate(message.Header.ApiKey);
            _queue.Add(message);
            return true;
        }

        private void Consume()
        {
            foreach (var message in _queue.GetConsumingEnumerable())
            {
                try
                {
                    _callbacks[message.Header.MessageName](message);
                }
                catch (Exception e)
                {
                    _traceLogger?.Error("Unhandled exception in " + message.Header.MessageName + ": " + e);
                }
            }
        }

        public void Dispose()
        {
            MessageService.RemoveQueue(this);
            _queue.CompleteAdding();
        }
    }

    public class MessageSubscriberBuilder
    {
        public MessageSubscriberBuilder(string queueName)
        {
            QueueName = queueName;
        }

        public string QueueName { get; }
        public int NumberOfAmqpConsumers { get; set; } = 1;
        public Func<ITraceLogger, IAuthHandler> CreateAuthHandler { get; set; }

        internal MessageSubscriber Build(ITraceLogger traceLogger) =>
            new MessageSubscriber(QueueName, NumberOfAmqpConsumers, CreateAuthHandler?.Invoke(traceLogger), traceLogger);
    }
}
