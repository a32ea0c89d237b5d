/*
 * Checks that the gateway and the broker can be reached, publishes one-off messages, and mirrors
 * charger state from the broker into static fields of ChargePointTerminalModel. TestMQTT sets two
 * connection flags: one from the HTTP device list and one from a test publish through
 * Publish_Application_Message. GetPortStatusOnChargerAsync runs one client per charger port under
 * a static CancellationTokenSource. Each of these clients probes for two seconds to decide whether
 * its topic is live, then keeps updating the port status until GetPortStatusOnChargerStop or a new
 * call cancels it. UseCloudSubscribe and WSSteeringSubscribe each connect their own client and
 * leave it subscribed, so its handler keeps one model field current.
 */
using pribeNor.Models;
using pribeNor.Services.HTTP;
using static MQTTnet.Client.MqttClientExtensions;
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Formatter;
using MQTTnet.Protocol;
using Plugin.BLE.Abstractions.Exceptions;
using System.Text.Json;
using System.Security.AccessControl;
using System.Security.Principal;
using static System.Net.WebRequestMethods;

namespace pribeNor.Services.MQTT;



public class MQTTService
{
    /// <summary>
    /// One settings object per service instance, supplying the broker address and credentials for
    /// Publish_Application_Message and the two subscribe methods; the port methods build their own.
    /// </summary>
    ServerConnectionModels serverConnectionModels = new ServerConnectionModels();
    public readonly string topics = "v1/devices/me/telemetry"; 
    private readonly string republishTopic = "v1/devices/me/telemetry";
    public readonly string device = "YOUR_DEVICE_ACCESS_TOKEN";
    /// <summary>
    /// Static, so it is shared by every MQTTService instance: starting or stopping port polling
    /// from one instance cancels polling started by any other.
    /// </summary>
    public static CancellationTokenSource _cts;



    /// <summary>
    /// Runs two independent checks in order; a failure in the first only sets its own flag to false
    /// and never stops the second.
    /// </summary>
    public async Task TestMQTT()
    {
        ErrorModels errorModels = new ErrorModels();
        HTTPService httpService = new HTTPService();
        try
        {
            var devices = await httpService.GetAllActiveDevices();
            bool found = false;
            // Only a device named exactly Gateway counts; the loop stops at the first match, and
            // an empty list leaves found false.
            foreach (HTTP.DeviceInfo device in devices)
            {
                if (device.Name == "Gateway") 
                {
                    errorModels.SettelteNorUConnection("true");
                    found = true;
                    break;
                }
                
            }
            if (!found)
            {
                errorModels.SettelteNorUConnection("false");
            }
            
            
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            errorModels.SettelteNorUConnection("false");
        }

        try
        {
            // Publish_Application_Message reports failure as false rather than throwing, so the
            // false branch covers connect and publish errors and the catch only sees exceptions
            // raised outside that call.
            if (await Publish_Application_Message(serverConnectionModels.EvThing, "telteNorUApp", "MQTTConnectionTest") == true){
                errorModels.SetEvThingConnection("true");
            }
            else
            {
                errorModels.SetEvThingConnection("false");
            };
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            errorModels.SetEvThingConnection("false");
            
        }
        

    }


    /// <summary>
    /// Opens a fresh connection for each call, publishes the payload once with the builder's
    /// default options, and returns true. The client is disposed when the method leaves, and any
    /// connect or publish exception is written to the console and turned into false.
    /// </summary>
    public async Task<bool> Publish_Application_Message(string Host, string topic, string Payload)
    {
        try
        {
            var mqttFactory = new MqttFactory();

            using var mqttClient = mqttFactory.CreateMqttClient();

            //FOR TCP V3
            var mqttClientOptions = new MqttClientOptionsBuilder()
            .WithTcpServer(Host)
            .WithCredentials(serverConnectionModels.MQTTUsername, serverConnectionModels.MQTTPassword) // If security is enabled on the MQTT Server
            .Build();

            // This promts the mqtt client to connect to the server.
            await mqttClient.ConnectAsync(mqttClientOptions, CancellationToken.None);

            // Building the message that we wish to send to the server. Topic is required but other properties are optional. 
            var applicationMessage = new MqttApplicationMessageBuilder()
                .WithTopic(topic)     //Unique Text identifier for the Device 
                .WithPayload(Payload) // The Message we will send to the topic
                .Build();

            // Sending of the message to the server. 
            await mqttClient.PublishAsync(applicationMessage, CancellationToken.None);
            return true;

        }
        catch(Exception ex)
        {
            Console.WriteLine(ex.ToString());
            return false;
        }
        
    }

    /// <summary>
    /// Cancels the shared token, which ends the endless waits in Port1Status and Port2Status so
    /// both disconnect; it does nothing if polling was never started.
    /// </summary>
    public void GetPortStatusOnChargerStop()
    {
        _cts?.Cancel();  // Signals cancellation to the subscription
        
    }
    public async Task GetPortStatusOnChargerAsync(string DeviceName) //This involves to topics Port1 and port2
    {
        
        try
        {
            
            // Cancelling first means only the newest pair of port tasks keeps running, while the
            // old pair sees its token cancelled and disconnects.
            _cts?.Cancel(); // Stops a polling that was not stopped before
            _cts = new CancellationTokenSource();

            var port1Task = Port1Status(DeviceName, _cts.Token);
            var port2Task = Port2Status(DeviceName, _cts.Token);

            // Completes only after both port tasks have ended, which normally happens only after
            // cancellation, so awaiting this call waits until polling is stopped; exceptions are
            // swallowed.
            await Task.WhenAll(port1Task, port2Task);

        }
        catch (Exception)
        {
            

        }
        
    }

    /// <summary>
    /// Connects one client for port 1 and decides within two seconds whether the broker is sending
    /// this charger's port 1 status. It writes the answer into
    /// ChargePointTerminalModel.MQTTConnection, which ChargePointService.CheckMQTTMethod reads,
    /// while the long-lived handler keeps copying each payload into Port1Status until cancellation.
    /// </summary>
    private async Task Port1Status(string DeviceName, CancellationToken cancellationToken)
    {
        
        ServerConnectionModels ConnectionModels = new ServerConnectionModels();

        var mqttFactory = new MqttFactory();
        using IMqttClient mqttClient = mqttFactory.CreateMqttClient();
        MqttClientOptions mqttClientOptions = new MqttClientOptionsBuilder()
        .WithTcpServer(ConnectionModels.EvThing)
        .WithCredentials(ConnectionModels.MQTTUsername, ConnectionModels.MQTTPassword)
        .WithCleanSession(true)
        .Build();

        // Handle incoming messages when the client is still running
        mqttClient.ApplicationMessageReceivedAsync += OnPortStatus1ReceivedAsync;

        
        
        
        bool messageReceived = false;

        // Probe handler that only records an arrival on the exact port 1 topic; it runs alongside
        // OnPortStatus1ReceivedAsync, which handles the same messages.
        Func<MqttApplicationMessageReceivedEventArgs, Task> portMessageReceived = e =>
        {
            if (e.ApplicationMessage.Topic == $"Belrolio/{DeviceName}/port1/ocpp_status")
            {
                messageReceived = true; // Mark as received, even though payload might be empty
            }
            return Task.CompletedTask;
        };
        mqttClient.ApplicationMessageReceivedAsync += portMessageReceived;




        try
        {
            // Connect before doing anything else
            await mqttClient.ConnectAsync(mqttClientOptions, cancellationToken);

            // Subscribe to the topic
            await mqttClient.SubscribeAsync(new MqttTopicFilterBuilder().WithTopic($"Belrolio/{DeviceName}/port1/ocpp_status").Build(), cancellationToken);

            // Wait to check if a message is received with a 2 seconds delay
            try
            {
                // If cancellation comes during this wait, the exception is caught here, so the
                // flag is still set from whatever arrived before it.
                await Task.Delay(2000, cancellationToken);
            }
            catch (TaskCanceledException)
            {
                //Then it will exit the try statement
            }

            // After waiting, check if a message was received
            if (!messageReceived)
            {
                ChargePointTerminalModel.MQTTConnection = "false";
            }
            else
            {
                ChargePointTerminalModel.MQTTConnection = "true";
            }

            // Once the probe handler is removed after the decision, later messages only update
            // Port1Status and no longer touch the flag.
            mqttClient.ApplicationMessageReceivedAsync -= portMessageReceived;


            // Wait until the subscription is cancelled
            try
            {
                // Keeps the connection and subscription open so Port1Status stays current; only
                // cancellation of the shared token ends this wait.
                await Task.Delay(Timeout.Infinite, cancellationToken);
            }
            catch (TaskCanceledException)
            {
               
            }

            await mqttClient.DisconnectAsync();
        }
        catch (Exception)
        {
            // Any failure to connect or subscribe, including cancellation before the connection is
            // made, marks MQTT as unavailable.
            ChargePointTerminalModel.MQTTConnection = "false";
        }
    }

    /// <summary>
    /// Same sequence as Port1Status but for port 2, with the probe result written to
    /// ChargePointTerminalModel.Port2exists, so a charger whose port 2 topic stays silent for two
    /// seconds is treated as having no second port.
    /// </summary>
    private async Task Port2Status(string DeviceName, CancellationToken cancellationToken)
    {
        ServerConnectionModels ConnectionModels = new ServerConnectionModels();

        var mqttFactory = new MqttFactory();
        using IMqttClient mqttClient = mqttFactory.CreateMqttClient();
        MqttClientOptions mqttClientOptions = new MqttClientOptionsBuilder()
        .WithTcpServer(ConnectionModels.EvThing)
        .WithCredentials(ConnectionModels.MQTTUsername, ConnectionModels.MQTTPassword)
        .WithCleanSession(true)
        .Build();

        // Handle incoming messages when the client is still running
        mqttClient.ApplicationMessageReceivedAsync += OnPortStatus2ReceivedAsync;




        bool messageReceived = false;

        Func<MqttApplicationMessageReceivedEventArgs, Task> portMessageReceived = e =>
        {
            if (e.ApplicationMessage.Topic == $"Belrolio/{DeviceName}/port2/ocpp_status")
            {
                messageReceived = true; // Mark as received, even though payload might be empty
            }
            return Task.CompletedTask;
        };
        mqttClient.ApplicationMessageReceivedAsync += portMessageReceived;




        try
        {
            // Connect before doing anything else
            await mqttClient.ConnectAsync(mqttClientOptions, cancellationToken);

            // Subscribe to the topic
            await mqttClient.SubscribeAsync(new MqttTopicFilterBuilder().WithTopic($"Belrolio/{DeviceName}/port2/ocpp_status").Build(), cancellationToken);

            // Wait to check if a message is received with a 2 seconds delay
            try
            {
                await Task.Delay(2000, cancellationToken);
            }
            catch (TaskCanceledException)
            {
                //Then it will exit the try statement
            }

            // After waiting, check if a message was received
            if (!messageReceived)
            {
                ChargePointTerminalModel.Port2exists = "false";
            }
            else
            {
                ChargePointTerminalModel.Port2exists = "true";
            }

            mqttClient.ApplicationMessageReceivedAsync -= portMessageReceived;


            // Wait until the subscription is cancelled
            try
            {
                await Task.Delay(Timeout.Infinite, cancellationToken);
            }
            catch (TaskCanceledException)
            {
                
            }



            await mqttClient.DisconnectAsync();
        }
        catch (Exception)
        {
            // A failed connect or subscribe also makes the second port count as absent.
            ChargePointTerminalModel.Port2exists = "false";
        }
    }


    /// <summary>
    /// Stores the raw payload text without parsing it; an unreadable payload leaves the previous
    /// Port1Status in place because the exception is swallowed.
    /// </summary>
    private Task OnPortStatus1ReceivedAsync(MqttApplicationMessageReceivedEventArgs e)
    {
        
        try
        {
            byte[] byteArray = e.ApplicationMessage.Payload;

            // Convert to string
            string msg = System.Text.Encoding.UTF8.GetString(byteArray);

            ChargePointTerminalModel.Port1Status = msg;
        }
        catch (Exception)
        {
        }
        
        return Task.CompletedTask;
    }

    /// <summary>
    /// Same as the port 1 handler, but writes Port2Status.
    /// </summary>
    private Task OnPortStatus2ReceivedAsync(MqttApplicationMessageReceivedEventArgs e)
    {

        try
        {
            byte[] byteArray = e.ApplicationMessage.Payload;

            // Convert to string
            string msg = System.Text.Encoding.UTF8.GetString(byteArray);

            ChargePointTerminalModel.Port2Status = msg;
        }
        catch (Exception)
        {
        }

        
        return Task.CompletedTask;
    }




    /// <summary>
    /// Connects and subscribes, then returns; the client is not disposed or disconnected here, so
    /// its handler keeps writing UseCloud for as long as the connection lasts. The token applies
    /// only to connecting and subscribing.
    /// </summary>
    public async Task UseCloudSubscribe(string DeviceName, CancellationToken cancellationToken)
    {
        var mqttFactory = new MqttFactory();
        IMqttClient mqttClient = mqttFactory.CreateMqttClient();
        MqttClientOptions mqttClientOptions = new MqttClientOptionsBuilder()
        .WithTcpServer(serverConnectionModels.EvThing)
        .WithCredentials(serverConnectionModels.MQTTUsername, serverConnectionModels.MQTTPassword)
        .WithCleanSession(true)
        .Build();


        // Handle incoming messages when the client is still running
        mqttClient.ApplicationMessageReceivedAsync += UseCloudSubscribeReceivedAsync;

        try
        {
            await mqttClient.ConnectAsync(mqttClientOptions, cancellationToken);

            await mqttClient.SubscribeAsync(new MqttTopicFilterBuilder().WithTopic($"Belrolio/{DeviceName}/config/external/use_cloud").Build(), cancellationToken);
        }
        catch (OperationCanceledException)
        {
            
        }
        catch (Exception)
        {
            
        }
    }
    private Task UseCloudSubscribeReceivedAsync(MqttApplicationMessageReceivedEventArgs e)
    {
        try
        {
            byte[] byteArray = e.ApplicationMessage.Payload;

            // Convert to string
            string msg = System.Text.Encoding.UTF8.GetString(byteArray);

            // The raw UTF-8 text, possibly empty, replaces the previous value with no parsing.
            ChargePointTerminalModel.UseCloud = msg;
        }
        catch (Exception)
        {
        }

        
        return Task.CompletedTask;
    }




    /// <summary>
    /// Follows the same pattern as UseCloudSubscribe, except that connect and subscribe have
    /// separate catch blocks, so a subscribe is still attempted after a failed connect and its own
    /// failure is swallowed too.
    /// </summary>
    public async Task WSSteeringSubscribe(string DeviceName, CancellationToken cancellationToken)
    {
        var mqttFactory = new MqttFactory();
        IMqttClient mqttClient = mqttFactory.CreateMqttClient();
        MqttClientOptions mqttClientOptions = new MqttClientOptionsBuilder()
        .WithTcpServer(serverConnectionModels.EvThing)
        .WithCredentials(serverConnectionModels.MQTTUsername, serverConnectionModels.MQTTPassword)
        .WithCleanSession(true)
        .Build();


        // Handle incoming messages when the client is still running
        mqttClient.ApplicationMessageReceivedAsync += WSSteeringSubscribeReceivedAsync;

        try
        {
            await mqttClient.ConnectAsync(mqttClientOptions, cancellationToken) ;

            

        }
        catch (Exception)
        {

        }

        try
        {
            await mqttClient.SubscribeAsync(new MqttTopicFilterBuilder().WithTopic($"Belrolio/{DeviceName}/set/ocppUri").Build(), cancellationToken);
        }
        catch (Exception)
        {

        }

        
    }
    private Task WSSteeringSubscribeReceivedAsync(MqttApplicationMessageReceivedEventArgs e)
    {
        try
        {
            byte[] byteArray = e.ApplicationMessage.Payload;

            // Convert to string
            string msg = System.Text.Encoding.UTF8.GetString(byteArray);

            // Each message replaces WSSteering with its raw payload text; an unreadable payload
            // leaves the old value.
            ChargePointTerminalModel.WSSteering = msg;
        }
        catch (Exception)
        {
        }

        
        return Task.CompletedTask;
    }

}
