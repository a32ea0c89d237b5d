// Stand-in for the telteNorU server (a replacement written for this project): the chargers' side of
// the EvThing broker. Connects to the broker (port 1883), retrying quietly while it is down, publishes
// the chargers' retained topics and hands the commands it receives to the chargers.
using System.Threading.Channels;
using MQTTnet;

namespace TelteNorU;

internal sealed class Broker
{
    private static readonly string[] commandTopics =
    {
        "cp/+/port/+/RemoteStartTransaction",
        "cp/+/port/+/RemoteStopTransaction",
        "Belrolio/+/set/usecloud",
        "Belrolio/+/set/ocppUri"
    };

    private readonly string host;
    private readonly IMqttClient client;
    private readonly Channel<MqttApplicationMessage> outbox = Channel.CreateUnbounded<MqttApplicationMessage>();

    // Runs on each connect (to publish everything again) and for each command received
    public Action Connected;
    public Action<string, string> Received;

    // host null or empty: no broker, publishing does nothing
    public Broker(string host)
    {
        this.host = host;
        client = new MqttClientFactory().CreateMqttClient();
        client.ApplicationMessageReceivedAsync += e =>
        {
            // A retained command is an old one: not carried out again
            if (!e.ApplicationMessage.Retain)
            {
                Received?.Invoke(e.ApplicationMessage.Topic, e.ApplicationMessage.ConvertPayloadToString() ?? "");
            }
            return Task.CompletedTask;
        };
    }

    public void Start(CancellationToken stopping)
    {
        if (string.IsNullOrEmpty(host))
        {
            return;
        }
        _ = KeepConnected(stopping);
        _ = SendOutbox(stopping);
    }

    // Messages go out in order; while the broker is down they are dropped, as everything is published again on connect
    public void Publish(string topic, string payload, bool retain)
    {
        if (string.IsNullOrEmpty(host))
        {
            return;
        }
        outbox.Writer.TryWrite(new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(payload).WithRetainFlag(retain).Build());
    }

    public async Task StopAsync()
    {
        try
        {
            if (client.IsConnected)
            {
                await client.DisconnectAsync();
            }
        }
        catch (Exception)
        {
        }
        client.Dispose();
    }

    private async Task KeepConnected(CancellationToken stopping)
    {
        bool saidDown = false;
        var options = new MqttClientOptionsBuilder()
            .WithTcpServer(host, 1883)
            .WithClientId("telteNorU-" + Guid.NewGuid().ToString("N").Substring(0, 12))
            .WithCleanSession(true)
            .Build();
        while (!stopping.IsCancellationRequested)
        {
            if (!client.IsConnected)
            {
                try
                {
                    await client.ConnectAsync(options, stopping);
                    var subscribe = new MqttClientSubscribeOptionsBuilder();
                    foreach (string topic in commandTopics)
                    {
                        subscribe.WithTopicFilter(topic);
                    }
                    await client.SubscribeAsync(subscribe.Build(), stopping);
                    Console.WriteLine($"broker: connected to {host}:1883");
                    saidDown = false;
                    Connected?.Invoke();
                }
                catch (Exception) when (!stopping.IsCancellationRequested)
                {
                    if (!saidDown)
                    {
                        Console.WriteLine($"broker: {host}:1883 not reachable, trying again every 2 s");
                        saidDown = true;
                    }
                }
                catch (Exception)
                {
                    return;
                }
            }
            try
            {
                await Task.Delay(2000, stopping);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }
    }

    private async Task SendOutbox(CancellationToken stopping)
    {
        try
        {
            await foreach (MqttApplicationMessage message in outbox.Reader.ReadAllAsync(stopping))
            {
                if (!client.IsConnected)
                {
                    continue;
                }
                try
                {
                    await client.PublishAsync(message, stopping);
                }
                catch (Exception) when (!stopping.IsCancellationRequested)
                {
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
    }
}
