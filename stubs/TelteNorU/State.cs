// Stand-in for the telteNorU server (a replacement written for this project): what it knows.
// Everything here is read and changed under the lock of TelteNorUState.Gate.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace TelteNorU;

public sealed class Tenant
{
    public Guid Id { get; set; }
}

public sealed class Customer
{
    public Guid Id { get; set; }
    public string Title { get; set; }
}

public sealed class User
{
    public Guid Id { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public Guid CustomerId { get; set; }
}

// One charger port: its OCPP status and its latest transaction id (0: none yet)
public sealed class Connector
{
    public int Id { get; set; }
    public string Status { get; set; } = "Preparing";
    public int TransactionId { get; set; }
}

public sealed class Device
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Label { get; set; }
    // Guid.Empty: the device belongs to no customer
    public Guid CustomerId { get; set; }
    public bool Active { get; set; }
    public string AccessToken { get; set; }
    public double PricePerKwh { get; set; }
    public double PowerKw { get; set; }
    public int Ports { get; set; }
    public bool PortServices { get; set; }
    public string UseCloud { get; set; } = "1";
    public string OcppUri { get; set; } = "";
    // Client attributes posted by the app (and seeded); the port ones are added when read
    public Dictionary<string, JsonNode> ClientAttributes { get; set; } = new();
    public Dictionary<string, JsonNode> SharedAttributes { get; set; } = new();

    [JsonIgnore]
    public List<Connector> Connectors { get; } = new();

    // The id after "charge_points/", used in the broker's topics
    [JsonIgnore]
    public string ChargerId => Name.StartsWith("charge_points/") ? Name.Substring("charge_points/".Length) : Name;
}

public sealed class Transaction
{
    public int Id { get; set; }
    public int TransactionId { get; set; }
    public Guid DeviceId { get; set; }
    public string DeviceName { get; set; }
    public int ConnectorId { get; set; }
    public string IdTag { get; set; }
    public DateTime StartTime { get; set; }
    // null while charging
    public DateTime? StopTime { get; set; }
    public double PricePerKwh { get; set; }
    public double PowerKw { get; set; }

    public bool Open => StopTime == null;

    public TimeSpan Duration => (StopTime ?? DateTime.UtcNow) - StartTime;

    // Energy is power times elapsed time
    public double Kwh => Math.Round(PowerKw * Duration.TotalHours, 3);

    public double Cost => Math.Round(Kwh * PricePerKwh, 2);

    // The figures as the app reads them: text, whCharged holding kWh
    public JsonObject ToJson()
    {
        var c = CultureInfo.InvariantCulture;
        return new JsonObject
        {
            ["id"] = Id,
            ["transactionId"] = TransactionId,
            ["deviceName"] = DeviceName,
            ["connectorId"] = ConnectorId,
            ["idTag"] = IdTag,
            ["startTime"] = StartTime.ToString("o", c),
            ["stopTime"] = StopTime?.ToString("o", c),
            ["chargingDuration"] = Duration.ToString(@"hh\:mm\:ss", c),
            ["pricePerKwh"] = PricePerKwh.ToString("0.00", c),
            ["whCharged"] = Kwh.ToString("0.000", c),
            ["totalCost"] = Cost.ToString("0.00", c)
        };
    }
}

public sealed class TelteNorUState
{
    public Tenant Tenant { get; set; }
    public List<Customer> Customers { get; set; } = new();
    public List<User> Users { get; set; } = new();
    public List<Device> Devices { get; set; } = new();

    [JsonIgnore]
    public List<Transaction> Transactions { get; } = new();

    // Logged-in users by their token; clear it to make every token stale
    [JsonIgnore]
    public Dictionary<string, User> Sessions { get; } = new();

    // Hold this while reading or changing anything above
    [JsonIgnore]
    public object Gate { get; } = new();

    public static TelteNorUState Load(string seedFile)
    {
        var options = new JsonSerializerOptions(JsonSerializerDefaults.Web) { ReadCommentHandling = JsonCommentHandling.Skip };
        var state = JsonSerializer.Deserialize<TelteNorUState>(File.ReadAllText(seedFile), options);
        foreach (Device device in state.Devices)
        {
            for (int n = 1; n <= device.Ports; n++)
            {
                device.Connectors.Add(new Connector { Id = n });
            }
        }
        return state;
    }

    public Device FindDevice(Guid id) => Devices.FirstOrDefault(d => d.Id == id);

    public Device FindDeviceByName(string name) => Devices.FirstOrDefault(d => d.Name == name);

    public Device FindDeviceByToken(string token) => Devices.FirstOrDefault(d => d.AccessToken == token);

    public Customer FindCustomer(Guid id) => Customers.FirstOrDefault(c => c.Id == id);

    public Transaction FindTransaction(int transactionId) => Transactions.FirstOrDefault(t => t.TransactionId == transactionId);

    // Gives a device to a customer, as ThingsBoard's assign-device-to-customer
    public void AssignDevice(Guid deviceId, Guid customerId)
    {
        lock (Gate)
        {
            Device device = FindDevice(deviceId) ?? throw new KeyNotFoundException($"no device {deviceId}");
            if (FindCustomer(customerId) == null)
            {
                throw new KeyNotFoundException($"no customer {customerId}");
            }
            device.CustomerId = customerId;
        }
    }

    // The device's client attributes with Connector{n}Status and connector{n}transactionId of each port
    public JsonObject ReadClientAttributes(Device device)
    {
        lock (Gate)
        {
            var attributes = new JsonObject();
            foreach (var pair in device.ClientAttributes)
            {
                attributes[pair.Key] = pair.Value?.DeepClone();
            }
            foreach (Connector c in device.Connectors)
            {
                attributes[$"Connector{c.Id}Status"] = c.Status;
                attributes[$"connector{c.Id}transactionId"] = c.TransactionId;
            }
            return attributes;
        }
    }
}
