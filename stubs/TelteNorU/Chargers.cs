// Stand-in for the telteNorU server (a replacement written for this project): the chargers it manages.
// Each port has an OCPP status; a start on a Preparing port opens a transaction and sets Charging,
// a stop closes it, sets Finishing, and after a while Preparing again (the car is still plugged in).
using System.Globalization;
using System.Text.Json.Nodes;

namespace TelteNorU;

// A start or stop the charger refuses; the message says why
public sealed class ChargerRefusedException : Exception
{
    public ChargerRefusedException(string message) : base(message)
    {
    }
}

public sealed class Chargers
{
    private readonly TelteNorUState state;
    private readonly Broker broker;
    private readonly CancellationToken stopping;

    // How long a port stays Finishing after a stop
    public TimeSpan Finishing { get; set; }

    internal Chargers(TelteNorUState state, Broker broker, TimeSpan finishing, CancellationToken stopping)
    {
        this.state = state;
        this.broker = broker;
        this.stopping = stopping;
        Finishing = finishing;
    }

    // Opens a transaction on a Preparing port and sets it Charging
    public Transaction Start(Device device, int port, string idTag)
    {
        lock (state.Gate)
        {
            Connector connector = PortOf(device, port);
            if (connector.Status != "Preparing")
            {
                throw new ChargerRefusedException($"{device.Name} port {port} is {connector.Status}, not Preparing");
            }
            var transaction = new Transaction
            {
                Id = state.Transactions.Count + 1,
                TransactionId = 5001 + state.Transactions.Count,
                DeviceId = device.Id,
                DeviceName = device.Name,
                ConnectorId = port,
                IdTag = idTag ?? "",
                StartTime = DateTime.UtcNow,
                PricePerKwh = device.PricePerKwh,
                PowerKw = device.PowerKw
            };
            state.Transactions.Add(transaction);
            connector.TransactionId = transaction.TransactionId;
            Console.WriteLine($"transaction {transaction.TransactionId} (id {transaction.Id}) started: {device.Name} port {port}, idTag {transaction.IdTag}");
            SetStatusLocked(device, connector, "Charging");
            return transaction;
        }
    }

    // Closes the device's open transaction with that transaction id
    public Transaction Stop(Device device, int transactionId)
    {
        lock (state.Gate)
        {
            Transaction transaction = state.Transactions.FirstOrDefault(t => t.DeviceId == device.Id && t.TransactionId == transactionId && t.Open);
            if (transaction == null)
            {
                throw new ChargerRefusedException($"{device.Name} has no open transaction {transactionId}");
            }
            return Close(device, transaction);
        }
    }

    // Closes the open transaction on a port
    public Transaction StopPort(Device device, int port)
    {
        lock (state.Gate)
        {
            PortOf(device, port);
            Transaction transaction = state.Transactions.FirstOrDefault(t => t.DeviceId == device.Id && t.ConnectorId == port && t.Open);
            if (transaction == null)
            {
                throw new ChargerRefusedException($"{device.Name} port {port} has no open transaction");
            }
            return Close(device, transaction);
        }
    }

    public void SetUseCloud(Device device, string value)
    {
        lock (state.Gate)
        {
            device.UseCloud = value;
            broker.Publish($"Belrolio/{device.ChargerId}/config/external/use_cloud", value, true);
        }
        Console.WriteLine($"use_cloud of {device.Name} set to {value}");
    }

    // Publishes every charger's retained topics (at start and on each connect to the broker)
    internal void PublishAll()
    {
        lock (state.Gate)
        {
            foreach (Device device in state.Devices.Where(d => d.Active && d.Connectors.Count > 0))
            {
                broker.Publish($"Belrolio/{device.ChargerId}/config/external/use_cloud", device.UseCloud, true);
                foreach (Connector connector in device.Connectors)
                {
                    broker.Publish($"Belrolio/{device.ChargerId}/port{connector.Id}/ocpp_status", connector.Status, true);
                }
            }
        }
    }

    // A command from the broker: cp/{id}/port/{n}/RemoteStartTransaction or RemoteStopTransaction,
    // Belrolio/{id}/set/usecloud or Belrolio/{id}/set/ocppUri
    internal void OnBrokerMessage(string topic, string payload)
    {
        string[] parts = topic.Split('/');
        Device device;
        lock (state.Gate)
        {
            device = state.FindDeviceByName("charge_points/" + parts[1]);
        }
        if (device == null || !device.Active)
        {
            Console.WriteLine($"mqtt {topic}: no such active charger, ignored");
            return;
        }
        try
        {
            if (parts[0] == "cp" && parts.Length == 5 && int.TryParse(parts[3], out int port))
            {
                JsonNode command = Json.ParseOrNull(payload);
                if (parts[4] == "RemoteStartTransaction")
                {
                    // Start turns a null idTag into an empty one, whereas OCPP 1.6 makes idTag
                    // required in RemoteStartTransaction.
                    Transaction t = Start(device, port, Json.Text(command?["idTag"]));
                    Console.WriteLine($"mqtt {topic}: Accepted, transaction {t.TransactionId}");
                }
                else if (parts[4] == "RemoteStopTransaction")
                {
                    // A missing transactionId counts as 0 and stops whatever transaction is open
                    // on the port, whereas OCPP 1.6 makes transactionId required in
                    // RemoteStopTransaction.
                    int transactionId = Json.Int(command?["transactionId"]) ?? 0;
                    Transaction t = transactionId != 0 ? Stop(device, transactionId) : StopPort(device, port);
                    Console.WriteLine($"mqtt {topic}: Accepted, transaction {t.TransactionId} stopped");
                }
            }
            else if (parts[0] == "Belrolio" && topic.EndsWith("/set/usecloud"))
            {
                SetUseCloud(device, payload.Trim());
            }
            else if (parts[0] == "Belrolio" && topic.EndsWith("/set/ocppUri"))
            {
                lock (state.Gate)
                {
                    device.OcppUri = payload;
                }
                Console.WriteLine($"OCPP URI of {device.Name} set to {payload}");
            }
        }
        catch (ChargerRefusedException e)
        {
            Console.WriteLine($"mqtt {topic}: Rejected, {e.Message}");
        }
    }

    private Transaction Close(Device device, Transaction transaction)
    {
        transaction.StopTime = DateTime.UtcNow;
        var c = CultureInfo.InvariantCulture;
        Console.WriteLine($"transaction {transaction.TransactionId} stopped: {device.Name} port {transaction.ConnectorId}, " +
            $"{transaction.Kwh.ToString("0.000", c)} kWh in {transaction.Duration.ToString(@"hh\:mm\:ss", c)}, cost {transaction.Cost.ToString("0.00", c)}");
        Connector connector = device.Connectors.First(k => k.Id == transaction.ConnectorId);
        SetStatusLocked(device, connector, "Finishing");
        _ = BackToPreparing(device, connector);
        return transaction;
    }

    // After the Finishing delay the port is Preparing again, as long as nothing else changed it
    private async Task BackToPreparing(Device device, Connector connector)
    {
        try
        {
            await Task.Delay(Finishing, stopping);
        }
        catch (OperationCanceledException)
        {
            return;
        }
        lock (state.Gate)
        {
            if (connector.Status == "Finishing")
            {
                SetStatusLocked(device, connector, "Preparing");
            }
        }
    }

    private Connector PortOf(Device device, int port)
    {
        if (!device.Active)
        {
            throw new ChargerRefusedException($"{device.Name} is offline");
        }
        return device.Connectors.FirstOrDefault(c => c.Id == port)
            ?? throw new ChargerRefusedException($"{device.Name} has no port {port}");
    }

    private void SetStatusLocked(Device device, Connector connector, string status)
    {
        connector.Status = status;
        broker.Publish($"Belrolio/{device.ChargerId}/port{connector.Id}/ocpp_status", status, true);
        Console.WriteLine($"status {device.Name} port {connector.Id}: {status}");
    }
}
