// Billing stand-in for Swedbank Pay: dotnet run --project stubs/SwedbankPay -- --urls http://127.0.0.1:18090 --token <token>
using SwedbankPay;

string url = "http://127.0.0.1:18090";
string token = null;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--urls") url = args[i + 1];
    else if (args[i] == "--token") token = args[i + 1];
}
if (string.IsNullOrEmpty(token))
{
    Console.Error.WriteLine("usage: SwedbankPay [--urls http://127.0.0.1:18090] --token <token>");
    return 2;
}

await using var standIn = await SwedbankPayStandIn.StartAsync(url, token, consoleLifetime: true);
Console.WriteLine($"SwedbankPay stand-in listening on {standIn.BaseAddress}");
await standIn.WaitForShutdownAsync();
return 0;
