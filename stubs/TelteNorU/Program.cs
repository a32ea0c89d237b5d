// Stand-in for the telteNorU server (a replacement written for this project), with the chargers it manages.
// dotnet run --project stubs/TelteNorU -- --urls http://127.0.0.1:18080 --mqtt 127.0.0.1 [--finishing SECONDS]
using System.Globalization;
using System.Runtime.InteropServices;
using TelteNorU;

string url = "http://127.0.0.1:18080";
string mqtt = null;
TimeSpan? finishing = null;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    switch (args[i])
    {
        case "--urls":
            url = args[i + 1];
            break;
        case "--mqtt":
            mqtt = args[i + 1];
            break;
        case "--finishing":
            finishing = TimeSpan.FromSeconds(double.Parse(args[i + 1], CultureInfo.InvariantCulture));
            break;
        default:
            Console.Error.WriteLine($"unknown option {args[i]}; use --urls URL --mqtt HOST --finishing SECONDS");
            return 2;
    }
}

await using TelteNorUServer server = await TelteNorUServer.StartAsync(url, mqtt, finishing);
Console.WriteLine($"telteNorU stand-in listening on {server.BaseAddress}" + (string.IsNullOrEmpty(mqtt) ? ", no broker" : $", broker {mqtt}:1883"));

// Runs until Ctrl+C or a TERM signal
var done = new TaskCompletionSource();
using var onInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; done.TrySetResult(); });
using var onTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; done.TrySetResult(); });
await done.Task;
Console.WriteLine("telteNorU stand-in stopping");
return 0;
