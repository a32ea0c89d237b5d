// Billing stand-in for Swedbank Pay's payment order API (POST /psp/paymentorders): checks and records orders, never marks one paid.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace SwedbankPay;

// An order the stand-in accepted.
public sealed record PaymentOrder(
    string Id, string Operation, string Instrument, string Currency, long Amount, long VatAmount,
    string Description, string UserAgent, string Language, string PayeeId, string PayeeReference);

public sealed class SwedbankPayStandIn : IAsyncDisposable
{
    readonly WebApplication _app;
    readonly string _token;
    readonly List<PaymentOrder> _orders = new();

    SwedbankPayStandIn(WebApplication app, string token)
    {
        _app = app;
        _token = token;
    }

    // The address it listens on, e.g. http://127.0.0.1:18090 (the real port when started on port 0).
    public string BaseAddress { get; private set; }

    // The orders it accepted, oldest first.
    public IReadOnlyList<PaymentOrder> Orders
    {
        get { lock (_orders) return _orders.ToArray(); }
    }

    // url may be http://127.0.0.1:0 for a free port; token is the bearer token callers must send.
    public static Task<SwedbankPayStandIn> StartAsync(string url, string token) => StartAsync(url, token, consoleLifetime: false);

    internal static async Task<SwedbankPayStandIn> StartAsync(string url, string token, bool consoleLifetime)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ApplicationName = typeof(SwedbankPayStandIn).Assembly.GetName().Name });
        builder.WebHost.UseUrls(url);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        if (!consoleLifetime)
        {
            // In-process: leave Ctrl+C and SIGTERM to the host program.
            builder.Services.AddSingleton<IHostLifetime, HostProgramLifetime>();
        }
        var app = builder.Build();
        var standIn = new SwedbankPayStandIn(app, token);
        app.MapPost("/psp/paymentorders", (HttpRequest request) => standIn.CreateAsync(request));
        await app.StartAsync();
        standIn.BaseAddress = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        return standIn;
    }

    internal Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

    public async ValueTask DisposeAsync() => await _app.DisposeAsync();

    async Task<IResult> CreateAsync(HttpRequest request)
    {
        if (request.Headers.Authorization.ToString() != "Bearer " + _token)
        {
            Console.WriteLine("SwedbankPay: refused order: 401 missing or wrong bearer token");
            return Problem(401, "unauthorized", "Unauthorized", "The bearer token is missing or wrong.", null);
        }

        JsonNode order = null;
        try
        {
            order = (await JsonNode.ParseAsync(request.Body))?["paymentorder"];
        }
        catch (System.Text.Json.JsonException)
        {
        }

        var problems = new List<(string Name, string Description)>();
        if (order is not JsonObject)
        {
            problems.Add(("Paymentorder", "missing or not a JSON object"));
        }
        else
        {
            if (Text(order["operation"]) != "Purchase") problems.Add(("Paymentorder.Operation", "must be Purchase"));
            if (Text(order["instrument"]) != "Swish") problems.Add(("Paymentorder.Instrument", "must be Swish"));
            if (!Regex.IsMatch(Text(order["currency"]) ?? "", "^[A-Z]{3}$")) problems.Add(("Paymentorder.Currency", "must be a three-letter currency code"));
            if (!(Integer(order["amount"]) > 0)) problems.Add(("Paymentorder.Amount", "must be a positive integer in minor units"));
            if (!(Integer(order["vatAmount"]) >= 0)) problems.Add(("Paymentorder.VatAmount", "must be a non-negative integer in minor units"));
            if (string.IsNullOrEmpty(Text(order["description"]))) problems.Add(("Paymentorder.Description", "is required"));
            if (string.IsNullOrEmpty(Text(order["userAgent"]))) problems.Add(("Paymentorder.UserAgent", "is required"));
            if (string.IsNullOrEmpty(Text(order["language"]))) problems.Add(("Paymentorder.Language", "is required"));
            if (string.IsNullOrEmpty(Text(order["payeeInfo"]?["payeeId"]))) problems.Add(("Paymentorder.PayeeInfo.PayeeId", "is required"));
            if (string.IsNullOrEmpty(Text(order["payeeInfo"]?["payeeReference"]))) problems.Add(("Paymentorder.PayeeInfo.PayeeReference", "is required"));
        }
        if (problems.Count > 0)
        {
            Console.WriteLine("SwedbankPay: refused order: 400 " + string.Join("; ", problems.Select(p => p.Name + " " + p.Description)));
            return Problem(400, "inputerror", "Error in input data", "Input validation failed, error description in problems node!", problems);
        }

        var accepted = new PaymentOrder(
            "/psp/paymentorders/" + Guid.NewGuid(), "Purchase", "Swish", Text(order["currency"]),
            Integer(order["amount"]).Value, Integer(order["vatAmount"]).Value, Text(order["description"]),
            Text(order["userAgent"]), Text(order["language"]),
            Text(order["payeeInfo"]["payeeId"]), Text(order["payeeInfo"]["payeeReference"]));
        lock (_orders) _orders.Add(accepted);
        Console.WriteLine($"SwedbankPay: accepted order {accepted.Id}: amount {accepted.Amount} {accepted.Currency} (minor units) by Swish, payee {accepted.PayeeId}, reference {accepted.PayeeReference}");

        var now = DateTime.UtcNow.ToString("o");
        // The created order carries no operations array of links, unlike Swedbank Pay's response,
        // which lists the URLs a caller uses to go on with the payment.
        return Results.Json(new
        {
            paymentorder = new
            {
                id = accepted.Id,
                created = now,
                updated = now,
                operation = accepted.Operation,
                status = "Initialized",
                currency = accepted.Currency,
                amount = accepted.Amount,
                vatAmount = accepted.VatAmount,
                description = accepted.Description,
                userAgent = accepted.UserAgent,
                language = accepted.Language,
                instrument = accepted.Instrument,
                payeeInfo = new { id = accepted.Id + "/payeeinfo" }
            }
        }, statusCode: 201);
    }

    static string Text(JsonNode node) => node is JsonValue value && value.TryGetValue(out string text) ? text : null;

    static long? Integer(JsonNode node) => node is JsonValue value && value.TryGetValue(out long number) ? number : null;

    static IResult Problem(int status, string type, string title, string detail, List<(string Name, string Description)> problems) => Results.Json(new
    {
        type = "https://api.payex.com/psp/errordetail/" + type,
        title,
        status,
        detail,
        problems = problems?.Select(p => new { name = p.Name, description = p.Description })
    }, statusCode: status, contentType: "application/problem+json");

    sealed class HostProgramLifetime : IHostLifetime
    {
        public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
