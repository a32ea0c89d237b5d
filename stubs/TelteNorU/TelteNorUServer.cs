// Stand-in for the telteNorU server (a replacement written for this project): its REST API, in the
// shape of ThingsBoard's, for the calls pribeNor's HTTPService makes. Usable from a test in-process:
//     await using var server = await TelteNorUServer.StartAsync("http://127.0.0.1:0", "127.0.0.1");
//     server.BaseAddress, server.State (under lock (server.State.Gate)), server.Chargers
using System.Text.Json.Nodes;

namespace TelteNorU;

public sealed class TelteNorUServer : IAsyncDisposable
{
    private readonly WebApplication app;
    private readonly Broker broker;
    private readonly CancellationTokenSource stopping = new();

    // The address it listens on, e.g. http://127.0.0.1:18080 (no trailing slash)
    public string BaseAddress { get; private set; }

    public TelteNorUState State { get; }

    public Chargers Chargers { get; }

    private TelteNorUServer(WebApplication app, TelteNorUState state, Broker broker, TimeSpan finishing)
    {
        this.app = app;
        this.broker = broker;
        State = state;
        Chargers = new Chargers(state, broker, finishing, stopping.Token);
        broker.Connected = Chargers.PublishAll;
        broker.Received = Chargers.OnBrokerMessage;
    }

    // url may end in :0 for any free port; mqttHost null or empty: no broker.
    // finishing: how long a port stays Finishing after a stop (15 s if not given).
    public static async Task<TelteNorUServer> StartAsync(string url, string mqttHost, TimeSpan? finishing = null)
    {
        TelteNorUState state = TelteNorUState.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.ClearProviders();
        builder.Logging.AddSimpleConsole();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls(url);
        WebApplication app = builder.Build();

        var server = new TelteNorUServer(app, state, new Broker(mqttHost), finishing ?? TimeSpan.FromSeconds(15));
        server.MapApi();
        await app.StartAsync();
        server.BaseAddress = app.Urls.First().TrimEnd('/');
        server.broker.Start(server.stopping.Token);
        return server;
    }

    public async ValueTask DisposeAsync()
    {
        stopping.Cancel();
        await broker.StopAsync();
        await app.StopAsync();
        await app.DisposeAsync();
    }

    private void MapApi()
    {
        // Every /api/ call but the login and the device calls (/api/v1/{token}/...) needs a logged-in user
        app.Use(async (context, next) =>
        {
            string path = context.Request.Path.Value ?? "";
            if (path.StartsWith("/api/") && path != "/api/auth/login" && !path.StartsWith("/api/v1/"))
            {
                User user = null;
                string header = context.Request.Headers["X-Authorization"].ToString();
                if (header.StartsWith("Bearer "))
                {
                    lock (State.Gate)
                    {
                        State.Sessions.TryGetValue(header.Substring("Bearer ".Length).Trim(), out user);
                    }
                }
                if (user == null)
                {
                    await Error(401, "Authentication failed").ExecuteAsync(context);
                    return;
                }
                context.Items["user"] = user;
            }
            await next();
        });

        app.MapPost("/api/auth/login", async (HttpRequest request) =>
        {
            JsonNode body = await Json.ReadBody(request);
            string username = Json.Text(body?["username"]);
            string password = Json.Text(body?["password"]);
            lock (State.Gate)
            {
                User user = State.Users.FirstOrDefault(u => u.Username == username && u.Password == password);
                if (user == null)
                {
                    Console.WriteLine($"login {username}: refused, wrong username or password");
                    return Error(401, "Invalid username or password");
                }
                string token = NewToken();
                State.Sessions[token] = user;
                Console.WriteLine($"login {username}: ok ({State.FindCustomer(user.CustomerId)?.Title})");
                return Results.Json(new { token = token, refreshToken = NewToken() });
            }
        });

        app.MapGet("/api/auth/user", (HttpContext context) =>
        {
            User user = (User)context.Items["user"];
            return Results.Json(new
            {
                id = Id("USER", user.Id),
                tenantId = Id("TENANT", State.Tenant.Id),
                customerId = Id("CUSTOMER", user.CustomerId),
                email = user.Username,
                name = user.Username,
                authority = "CUSTOMER_USER",
                scopes = new[] { "CUSTOMER_USER" },
                firstName = user.FirstName,
                lastName = user.LastName
            });
        });

        app.MapGet("/api/customer/{customerId}", (string customerId, HttpContext context) =>
        {
            lock (State.Gate)
            {
                IResult refused = CheckCustomer(context, customerId, out Customer customer);
                if (refused != null)
                {
                    return refused;
                }
                return Results.Json(new
                {
                    id = Id("CUSTOMER", customer.Id),
                    tenantId = Id("TENANT", State.Tenant.Id),
                    title = customer.Title,
                    name = customer.Title
                });
            }
        });

        app.MapGet("/api/customer/{customerId}/devices", (string customerId, HttpContext context) =>
        {
            lock (State.Gate)
            {
                IResult refused = CheckCustomer(context, customerId, out Customer customer);
                if (refused != null)
                {
                    return refused;
                }
                return DevicePage(context, State.Devices.Where(d => d.CustomerId == customer.Id), false);
            }
        });

        // Any logged-in customer user gets the devices of every customer here, unlike ThingsBoard,
        // which allows this call only to a tenant administrator.
        app.MapGet("/api/tenant/devices", (HttpContext context) =>
        {
            lock (State.Gate)
            {
                return DevicePage(context, State.Devices, false);
            }
        });

        app.MapGet("/api/tenant/deviceInfos", (HttpContext context) =>
        {
            lock (State.Gate)
            {
                return DevicePage(context, State.Devices, true);
            }
        });

        // No user check is made here, so any logged-in user can read any device's access token. In
        // ThingsBoard, access to device credentials depends on the caller's authority.
        app.MapGet("/api/device/{deviceId}/credentials", (string deviceId) =>
        {
            lock (State.Gate)
            {
                Device device = Guid.TryParse(deviceId, out Guid id) ? State.FindDevice(id) : null;
                if (device == null)
                {
                    return Error(404, $"Device with id [{deviceId}] is not found");
                }
                return Results.Json(new
                {
                    deviceId = Id("DEVICE", device.Id),
                    credentialsType = "ACCESS_TOKEN",
                    credentialsId = device.AccessToken
                });
            }
        });

        // ThingsBoard's assign-device-to-customer
        app.MapPost("/api/customer/{customerId}/device/{deviceId}", (string customerId, string deviceId, HttpContext context) =>
        {
            lock (State.Gate)
            {
                Customer customer = Guid.TryParse(customerId, out Guid cid) ? State.FindCustomer(cid) : null;
                Device device = Guid.TryParse(deviceId, out Guid did) ? State.FindDevice(did) : null;
                if (customer == null || device == null)
                {
                    return Error(404, customer == null ? $"Customer with id [{customerId}] is not found" : $"Device with id [{deviceId}] is not found");
                }
                // Any logged-in user may assign any device to any customer here, unlike
                // ThingsBoard, which allows assignment only to a tenant administrator.
                device.CustomerId = customer.Id;
                Console.WriteLine($"device {device.Name} assigned to {customer.Title}");
                return Results.Json(DeviceJson(device, false));
            }
        });

        app.MapGet("/api/v1/{token}/attributes", (string token, HttpRequest request) =>
        {
            Device device;
            lock (State.Gate)
            {
                device = State.FindDeviceByToken(token);
            }
            if (device == null)
            {
                return Error(401, "Invalid device token");
            }
            JsonObject client = State.ReadClientAttributes(device);
            JsonObject shared;
            lock (State.Gate)
            {
                shared = new JsonObject(device.SharedAttributes.Select(p => KeyValuePair.Create(p.Key, p.Value?.DeepClone())));
            }
            return Results.Json(new JsonObject
            {
                ["client"] = Only(client, request.Query["clientKeys"]),
                ["shared"] = Only(shared, request.Query["sharedKeys"])
            });
        });

        app.MapPost("/api/v1/{token}/attributes", async (string token, HttpRequest request) =>
        {
            JsonNode body = await Json.ReadBody(request);
            lock (State.Gate)
            {
                Device device = State.FindDeviceByToken(token);
                if (device == null)
                {
                    return Error(401, "Invalid device token");
                }
                if (body is not JsonObject attributes)
                {
                    return Error(400, "Attributes must be a JSON object");
                }
                foreach (var pair in attributes)
                {
                    device.ClientAttributes[pair.Key] = pair.Value?.DeepClone();
                }
                Console.WriteLine($"attributes of {device.Name}: {attributes.ToJsonString()}");
                return Results.Ok();
            }
        });

        // Two-way RPC to a charger, from the user terminal
        app.MapPost("/api/rpc/twoway/{deviceId}", async (string deviceId, HttpRequest request) =>
        {
            JsonNode body = await Json.ReadBody(request);
            Device device;
            lock (State.Gate)
            {
                device = Guid.TryParse(deviceId, out Guid id) ? State.FindDevice(id) : null;
            }
            if (device == null)
            {
                return Error(404, $"Device with id [{deviceId}] is not found");
            }
            string method = Json.Text(body?["method"]);
            JsonNode parameters = body?["params"];
            if (!device.Active)
            {
                Console.WriteLine($"rpc twoway {device.Name} {method}: device is offline");
                return Error(504, "Device is offline, request timed out");
            }
            // The reply comes from Chargers within this call, and only the two transaction methods
            // are known. ThingsBoard instead forwards a two-way RPC to the device and returns
            // whatever the device answers.
            try
            {
                if (method == "RemoteStartTransaction")
                {
                    int port = Json.Int(parameters?["connector_id"]) ?? Json.Int(parameters?["connectorId"]) ?? 0;
                    string idTag = Json.Text(parameters?["tag"]) ?? Json.Text(parameters?["idTag"]);
                    Console.WriteLine($"rpc twoway {device.Name} RemoteStartTransaction port {port}");
                    Chargers.Start(device, port, idTag);
                }
                else if (method == "RemoteStopTransaction")
                {
                    int transactionId = Json.Int(parameters?["transactionId"]) ?? 0;
                    Console.WriteLine($"rpc twoway {device.Name} RemoteStopTransaction transaction {transactionId}");
                    Chargers.Stop(device, transactionId);
                }
                else
                {
                    Console.WriteLine($"rpc twoway {device.Name} {method}: unknown method");
                    return Error(400, $"Unknown method {method}");
                }
                return Results.Json(new { status = "Accepted" });
            }
            catch (ChargerRefusedException e)
            {
                Console.WriteLine($"rpc twoway {device.Name} {method}: Rejected, {e.Message}");
                return Results.Json(new { status = "Rejected", reason = e.Message });
            }
        });

        // A call to a charger's port service script: {method, params: {port, data}}
        app.MapPost("/api/v1/{token}/rpc", async (string token, HttpRequest request) =>
        {
            JsonNode body = await Json.ReadBody(request);
            Device device;
            lock (State.Gate)
            {
                device = State.FindDeviceByToken(token);
            }
            if (device == null)
            {
                return Error(401, "Invalid device token");
            }
            string method = Json.Text(body?["method"]);
            JsonNode data = body?["params"]?["data"];
            int port = Json.Int(body?["params"]?["port"]) ?? Json.Int(data?["connectorId"]) ?? 0;
            Console.WriteLine($"rpc script {device.Name} {method} port {port} data {data?.ToJsonString()}");
            if (method == "getTransactionKwh")
            {
                int transactionId = Json.Int(data?["TransactionId"]) ?? 0;
                lock (State.Gate)
                {
                    Transaction transaction = State.FindTransaction(transactionId);
                    if (transaction == null || transaction.DeviceId != device.Id)
                    {
                        return Error(404, $"No transaction {transactionId} on {device.Name}");
                    }
                    return Results.Json(transaction.Kwh);
                }
            }
            if (method != "RemoteStartTransaction" && method != "RemoteStopTransaction")
            {
                return Error(400, $"Unknown method {method}");
            }
            if (!device.PortServices || port < 1 || port > device.Ports)
            {
                Console.WriteLine($"rpc script {device.Name} {method}: no port service for port {port}");
                return Error(404, $"{device.Name} has no port service for port {port}");
            }
            try
            {
                if (method == "RemoteStartTransaction")
                {
                    Chargers.Start(device, port, Json.Text(data?["idTag"]));
                }
                else
                {
                    Chargers.StopPort(device, port);
                }
                return Results.Json(new { status = "Accepted" });
            }
            catch (ChargerRefusedException e)
            {
                Console.WriteLine($"rpc script {device.Name} {method}: Rejected, {e.Message}");
                return Results.Json(new { status = "Rejected", reason = e.Message });
            }
        });

        // The charger's port services; pageSize 0 gives all
        app.MapGet("/api/v1/{token}/widgets", (string token, int? page, int? pageSize) =>
        {
            Device device;
            lock (State.Gate)
            {
                device = State.FindDeviceByToken(token);
            }
            if (device == null)
            {
                return Error(401, "Invalid device token");
            }
            var services = new List<string>();
            if (device.PortServices)
            {
                for (int n = 1; n <= device.Ports; n++)
                {
                    services.Add($"{BaseAddress}/rest/api/1.0/cs/{device.ChargerId}_port{n}/");
                }
            }
            int size = pageSize ?? 0;
            if (size > 0)
            {
                services = services.Skip((page ?? 0) * size).Take(size).ToList();
            }
            return Results.Json(services);
        });

        app.MapGet("/api/transactions/latest", (string deviceName, int? connectorId) =>
        {
            lock (State.Gate)
            {
                Transaction transaction = State.Transactions
                    .Where(t => t.DeviceName == deviceName && (connectorId == null || t.ConnectorId == connectorId))
                    .LastOrDefault();
                if (transaction == null)
                {
                    return Error(404, $"No transaction on {deviceName} port {connectorId}");
                }
                return Results.Json(transaction.ToJson());
            }
        });

        app.MapGet("/api/transactions/{transactionId}", (string transactionId) =>
        {
            lock (State.Gate)
            {
                Transaction transaction = int.TryParse(transactionId, out int id) ? State.FindTransaction(id) : null;
                if (transaction == null)
                {
                    return Error(404, $"No transaction {transactionId}");
                }
                return Results.Json(transaction.ToJson());
            }
        });
    }

    // A customer user only sees its own customer
    private IResult CheckCustomer(HttpContext context, string customerId, out Customer customer)
    {
        customer = Guid.TryParse(customerId, out Guid id) ? State.FindCustomer(id) : null;
        if (customer == null)
        {
            return Error(404, $"Customer with id [{customerId}] is not found");
        }
        if (((User)context.Items["user"]).CustomerId != customer.Id)
        {
            return Error(403, "You don't have permission to perform this operation!");
        }
        return null;
    }

    // A page of devices: ?pageSize= (1 or more, 100 if not given) &page= (from 0)
    private IResult DevicePage(HttpContext context, IEnumerable<Device> devices, bool withInfo)
    {
        // A missing or unparsable pageSize or page falls back to 100 or 0, and textSearch,
        // sortProperty and sortOrder are ignored. In ThingsBoard, pageSize and page are required
        // and the others filter and sort the page.
        int pageSize = int.TryParse(context.Request.Query["pageSize"], out int s) ? s : 100;
        int page = int.TryParse(context.Request.Query["page"], out int p) ? p : 0;
        if (pageSize < 1 || page < 0)
        {
            return Error(400, "pageSize must be 1 or more and page 0 or more");
        }
        List<Device> all = devices.ToList();
        int totalPages = (all.Count + pageSize - 1) / pageSize;
        var data = new JsonArray(all.Skip(page * pageSize).Take(pageSize).Select(d => (JsonNode)DeviceJson(d, withInfo)).ToArray());
        return Results.Json(new JsonObject
        {
            ["data"] = data,
            ["totalPages"] = totalPages,
            ["totalElements"] = all.Count,
            ["hasNext"] = page + 1 < totalPages
        });
    }

    private JsonObject DeviceJson(Device device, bool withInfo)
    {
        // type is always "default", and the JSON has no deviceProfileId, createdTime or
        // additionalInfo, all fields that ThingsBoard's device JSON carries.
        var json = new JsonObject
        {
            ["id"] = Id("DEVICE", device.Id),
            ["tenantId"] = Id("TENANT", State.Tenant.Id),
            ["customerId"] = Id("CUSTOMER", device.CustomerId),
            ["name"] = device.Name,
            ["type"] = "default",
            ["label"] = device.Label
        };
        if (withInfo)
        {
            json["customerTitle"] = State.FindCustomer(device.CustomerId)?.Title;
            json["active"] = device.Active;
        }
        return json;
    }

    // An entity id as ThingsBoard writes it; a device of no customer has the all-zero customer id
    private static JsonObject Id(string entityType, Guid id) => new JsonObject { ["entityType"] = entityType, ["id"] = id.ToString() };

    // The listed keys of the attributes (all when the query leaves the keys out)
    private static JsonObject Only(JsonObject attributes, string keys)
    {
        if (keys == null)
        {
            return attributes;
        }
        var wanted = keys.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var result = new JsonObject();
        foreach (string key in wanted)
        {
            if (attributes.TryGetPropertyValue(key, out JsonNode value))
            {
                result[key] = value?.DeepClone();
            }
        }
        return result;
    }

    /// <summary>
    /// Every status but 401 and 403 gets errorCode 30, so a 404 goes out as 30. ThingsBoard sends
    /// 32 for an item that is not found.
    /// </summary>
    private static IResult Error(int status, string message) =>
        Results.Json(new { status = status, message = message, errorCode = status == 401 ? 10 : status == 403 ? 20 : 30 }, statusCode: status);

    /// <summary>
    /// Session tokens are random hex strings that are never checked for expiry, and the
    /// refreshToken given at login is stored nowhere. ThingsBoard's login returns JWTs that expire
    /// and a refresh token that can be exchanged for new ones.
    /// </summary>
    private static string NewToken() => Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
}
