/*
 * Listens to an MQTT broker and keeps every received message, decides how a charger is steered,
 * and stores slash-separated topics in a tree. ChargePointService builds one client in its
 * constructor and wires the connect and receive handlers, but it only talks to the broker once
 * ConnectAsync is called. On connect the client subscribes to every topic with the '#' wildcard,
 * and each message is appended to Messages as its topic plus UTF-8 text. The two check methods
 * answer whether the charger is steered through the database (via HTTP calls) or over MQTT (via a
 * static flag that MQTTService writes). TopicTree and TreeNode form a tree keyed by topic levels.
 */
using MQTTnet.Client;
using MQTTnet;
using System.Collections.ObjectModel;
using pribeNor.Models;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using static MQTTnet.Client.MqttClientExtensions;

namespace pribeNor.Services.MQTT.ChargePointService
{
    public class MqttMessage
    {
        public string Topic { get; set; }
        public string Message { get; set; }
    }
    public class ChargePointService
    {

        /// <summary>
        /// Grows by one entry per received message and is never trimmed here; it is created after
        /// the options are built, so it stays null if building them throws.
        /// </summary>
        public ObservableCollection<MqttMessage> Messages { get; private set; }
        private IMqttClient _client;
        private MqttClientOptions _options;
        private HTTP.DeviceInfo _device;






        /// <summary>
        /// Builds the client and options without connecting; exceptions are written to the console
        /// and swallowed, which can leave _client, _options and Messages null.
        /// </summary>
        public ChargePointService()
        {
            
            try
            {
                ServerConnectionModels ConnectionModels = new ServerConnectionModels();

                var mqttFactory = new MqttFactory();
                _client = mqttFactory.CreateMqttClient();
                _options = new MqttClientOptionsBuilder()
                    .WithTcpServer(ConnectionModels.EvThing)
                    .WithCredentials("YOUR_MQTT_USERNAME", "YOUR_MQTT_PASSWORD") 
                    .Build();

                Messages = new ObservableCollection<MqttMessage>();

                // Handlers are attached before ConnectAsync can run, so the wildcard subscription
                // is made on each successful connect.
                _client.ConnectedAsync += OnConnectedAsync;
                _client.ApplicationMessageReceivedAsync += OnMessageReceivedAsync;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
  
        public ChargePointService(HTTP.DeviceInfo device) : this()
        {
            _device = device;
        }

        // The charger is steered through the database when the server lists a port service for it
        public async Task<bool> CheckDataBaseMethod()
        {
            try
            {
                HTTP.HTTPService httpService = new HTTP.HTTPService();
                // Cuts a fixed-length prefix without checking that it matches, e.g. the name
                // charge_points/abc gives the id abc; a null device or a name shorter than the
                // prefix throws, and the catch returns false.
                string id = _device.Name.Substring("charge_points/".Length);
                string accesstoken = await httpService.GetAccessToken(_device.Id);
                // Returns true on the first widget entry that contains this id's port path, e.g.
                // /rest/api/1.0/cs/abc_port for id abc; an empty list gives false, as does any
                // HTTP failure through the catch.
                foreach (string portname in await httpService.GetWidgetInformation(accesstoken, 0, 0))
                {
                    if (portname.Contains($"/rest/api/1.0/cs/{id}_port"))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // The charger is steered over MQTT when its port statuses come over MQTT
        public bool CheckMQTTMethod()
        {
            // Compares with the text "true", so any other value counts as not steered over MQTT;
            // MQTTService.Port1Status writes this flag after its two-second probe.
            return ChargePointTerminalModel.MQTTConnection == "true";
        }

        private Task OnConnectedAsync(MqttClientConnectedEventArgs e)
        {
            
            try
            {
                Console.WriteLine("Connected successfully with MQTT Brokers.");
                // Subscribe to a topic pattern
                return _client.SubscribeAsync("#");

            }
            catch (Exception)
            {
                Console.WriteLine("Failed with MQTT Brokers.");
                
                return _client.SubscribeAsync("#");

            }
            
        }


        private Task OnMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs e)
        {
            try
            {

                // Extract topic and message
                string topic = e.ApplicationMessage.Topic;
                // A payload that cannot be read throws, and the catch drops the message without
                // adding it.
                string message = System.Text.Encoding.UTF8.GetString(e.ApplicationMessage.Payload);

                // Add the received message to the ObservableCollection
                Messages.Add(new MqttMessage { Topic = topic, Message = message });

                return Task.CompletedTask;
            }
            catch (Exception)
            {
                return Task.CompletedTask;
            }
        }

        public async Task ConnectAsync()
        {
            try
            {
                await _client.ConnectAsync(_options);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

        }
    }

    public class TopicTree
    {
        public TreeNode Root { get; set; }

        public TopicTree()
        {
            Root = new TreeNode("Root");
        }

        public void AddTopic(string topic, string value)
        {
            // Every segment becomes a level, including empty ones; "/a" has an empty first
            // segment, and "a/b/c" walks Root, a, b, c, creating any missing node on the way.
            var parts = topic.Split('/');
            TreeNode current = Root;

            foreach (var part in parts)
            {
                var child = current.GetChild(part);
                if (child == null)
                {
                    child = new TreeNode(part);
                    current.AddChild(part, child);
                }
                current = child;
            }
            // Only the last node gets the value; adding the same topic again overwrites it, and
            // intermediate nodes keep a null value unless they were added as topics themselves.
            current.Value = value; // Set the final value on the last level
        }

        /// <summary>
        /// Returns null as soon as a segment is missing; a topic that stops at an intermediate
        /// level returns that node even though its Value may be null.
        /// </summary>
        public TreeNode? FindNode(string topic)
        {
            var parts = topic.Split('/');
            TreeNode current = Root;

            foreach (var part in parts)
            {
                current = current.GetChild(part);
                if (current == null)
                {
                    return null; // Node not found
                }
            }
            return current;
        }

        // Optional: Method to print the tree (for debugging)
        public void PrintTree(TreeNode node, string indent = "")
        {
            // Writes the node depth-first, with each child indented two spaces more than its
            // parent; pass Root to print the whole tree.
            Console.WriteLine(indent + node.Name + " : " + node.Value);
            foreach (var child in node.Children.Values)
            {
                PrintTree(child, indent + "  ");
            }
        }
    }

    public class TreeNode
    {
        public string Name { get; set; }  // Node name (value for the tree)
        public Dictionary<string, TreeNode>? Children { get; set; } // Subnodes (child nodes)
        public string? Value { get; set; }

        public TreeNode(string name)
        {
            Name = name;
            Children = new Dictionary<string, TreeNode>();
            Value = null; 
        }

        /// <summary>
        /// Keeps the first node added under a name and ignores any later node with the same name.
        /// </summary>
        public void AddChild(string childName, TreeNode childNode)
        {
            if (!Children.ContainsKey(childName))
            {
                Children[childName] = childNode;
            }
        }
        
        public TreeNode? GetChild(string childName)
        {
            // Return child if it exists
            if (!Children.ContainsKey(childName))
            {
                return null;
            }
            return Children[childName];
        }

    }
    

}
