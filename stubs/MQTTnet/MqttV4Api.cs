// Stands in for MQTTnet 4.x's client API (the one the app is written against), handing the work on to the served MQTTnet 5.x.
extern alias v5;

using System;
using System.Buffers;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet.Client;
using MQTTnet.Packets;

namespace MQTTnet
{
    public sealed class MqttFactory
    {
        readonly v5::MQTTnet.MqttClientFactory _factory = new v5::MQTTnet.MqttClientFactory();

        public IMqttClient CreateMqttClient() => new MqttClient(_factory.CreateMqttClient());
    }

    public sealed class MqttApplicationMessage
    {
        internal MqttApplicationMessage(string topic, byte[] payload)
        {
            Topic = topic;
            Payload = payload;
        }

        public string Topic { get; }

        public byte[] Payload { get; }
    }

    public sealed class MqttApplicationMessageBuilder
    {
        string _topic;
        byte[] _payload = Array.Empty<byte>();

        public MqttApplicationMessageBuilder WithTopic(string topic)
        {
            _topic = topic;
            return this;
        }

        public MqttApplicationMessageBuilder WithPayload(string payload)
        {
            _payload = payload == null ? Array.Empty<byte>() : System.Text.Encoding.UTF8.GetBytes(payload);
            return this;
        }

        public MqttApplicationMessage Build() => new MqttApplicationMessage(_topic, _payload);
    }

    public sealed class MqttTopicFilterBuilder
    {
        string _topic;

        public MqttTopicFilterBuilder WithTopic(string topic)
        {
            _topic = topic;
            return this;
        }

        /// <summary>
        /// This stub builds a filter from any topic, including null, whereas MQTTnet 4.x's builder
        /// throws when no topic is set.
        /// </summary>
        public MqttTopicFilter Build() => new MqttTopicFilter(_topic);
    }
}

namespace MQTTnet.Packets
{
    public sealed class MqttTopicFilter
    {
        internal MqttTopicFilter(string topic) => Topic = topic;

        internal string Topic { get; }
    }
}

namespace MQTTnet.Formatter
{
    internal static class Namespace { }
}

namespace MQTTnet.Protocol
{
    internal static class Namespace { }
}

namespace MQTTnet.Client
{
    public interface IMqttClient : IDisposable
    {
        event Func<MqttClientConnectedEventArgs, Task> ConnectedAsync;

        event Func<MqttApplicationMessageReceivedEventArgs, Task> ApplicationMessageReceivedAsync;

        Task ConnectAsync(MqttClientOptions options, CancellationToken cancellationToken = default);

        Task PublishAsync(MqttApplicationMessage applicationMessage, CancellationToken cancellationToken = default);
    }

    public sealed class MqttClientOptions
    {
        internal MqttClientOptions(v5::MQTTnet.MqttClientOptions options) => Options = options;

        internal v5::MQTTnet.MqttClientOptions Options { get; }
    }

    public sealed class MqttClientOptionsBuilder
    {
        readonly v5::MQTTnet.MqttClientOptionsBuilder _builder = new v5::MQTTnet.MqttClientOptionsBuilder();

        public MqttClientOptionsBuilder WithTcpServer(string server)
        {
            _builder.WithTcpServer(server);
            return this;
        }

        public MqttClientOptionsBuilder WithCredentials(string username, string password)
        {
            _builder.WithCredentials(username, password);
            return this;
        }

        public MqttClientOptionsBuilder WithCleanSession(bool value)
        {
            _builder.WithCleanSession(value);
            return this;
        }

        public MqttClientOptions Build() => new MqttClientOptions(_builder.Build());
    }

    public sealed class MqttClientConnectedEventArgs
    {
        /// <summary>
        /// The arguments carry nothing here, whereas MQTTnet 4.x's connected event gives the
        /// ConnectResult of the connection.
        /// </summary>
        internal MqttClientConnectedEventArgs() { }
    }

    public sealed class MqttApplicationMessageReceivedEventArgs
    {
        internal MqttApplicationMessageReceivedEventArgs(MqttApplicationMessage applicationMessage) => ApplicationMessage = applicationMessage;

        public MqttApplicationMessage ApplicationMessage { get; }
    }

    public static class MqttClientExtensions
    {
        public static Task SubscribeAsync(this IMqttClient mqttClient, MqttTopicFilter topicFilter, CancellationToken cancellationToken = default)
            => ((MqttClient)mqttClient).SubscribeAsync(topicFilter.Topic, cancellationToken);

        public static Task SubscribeAsync(this IMqttClient mqttClient, string topic)
            => ((MqttClient)mqttClient).SubscribeAsync(topic, CancellationToken.None);

        public static Task DisconnectAsync(this IMqttClient mqttClient)
            => v5::MQTTnet.MqttClientExtensions.DisconnectAsync(((MqttClient)mqttClient).Inner);
    }

    // The 4.x client over a 5.x client. Every handler added to an event is awaited in turn, as 4.x's AsyncEvent does.
    internal sealed class MqttClient : IMqttClient
    {
        internal MqttClient(v5::MQTTnet.IMqttClient inner)
        {
            Inner = inner;
            Inner.ConnectedAsync += async e =>
            {
                var args = new MqttClientConnectedEventArgs();
                foreach (var handler in ConnectedAsync?.GetInvocationList() ?? Array.Empty<Delegate>())
                {
                    await ((Func<MqttClientConnectedEventArgs, Task>)handler)(args);
                }
            };
            Inner.ApplicationMessageReceivedAsync += async e =>
            {
                var message = new MqttApplicationMessage(e.ApplicationMessage.Topic, e.ApplicationMessage.Payload.ToArray());
                var args = new MqttApplicationMessageReceivedEventArgs(message);
                foreach (var handler in ApplicationMessageReceivedAsync?.GetInvocationList() ?? Array.Empty<Delegate>())
                {
                    await ((Func<MqttApplicationMessageReceivedEventArgs, Task>)handler)(args);
                }
            };
        }

        internal v5::MQTTnet.IMqttClient Inner { get; }

        public event Func<MqttClientConnectedEventArgs, Task> ConnectedAsync;

        public event Func<MqttApplicationMessageReceivedEventArgs, Task> ApplicationMessageReceivedAsync;

        /// <summary>
        /// This returns a plain Task, whereas MQTTnet 4.x's ConnectAsync gives the
        /// MqttClientConnectResult.
        /// </summary>
        public Task ConnectAsync(MqttClientOptions options, CancellationToken cancellationToken = default)
            => Inner.ConnectAsync(options.Options, cancellationToken);

        public Task PublishAsync(MqttApplicationMessage applicationMessage, CancellationToken cancellationToken = default)
        {
            // Only the topic and payload are passed on, so each message goes out with the 5.x
            // builder's default quality of service and retain flag. MQTTnet 4.x's message carries
            // both as the caller sets them.
            var message = new v5::MQTTnet.MqttApplicationMessageBuilder()
                .WithTopic(applicationMessage.Topic)
                .WithPayload(applicationMessage.Payload)
                .Build();
            return Inner.PublishAsync(message, cancellationToken);
        }

        internal Task SubscribeAsync(string topic, CancellationToken cancellationToken)
        {
            var options = new v5::MQTTnet.MqttClientSubscribeOptionsBuilder().WithTopicFilter(topic).Build();
            return Inner.SubscribeAsync(options, cancellationToken);
        }

        public void Dispose() => Inner.Dispose();
    }
}
