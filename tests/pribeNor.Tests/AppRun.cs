using System.Diagnostics;
using System.Net.Sockets;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using SwedbankPay;
using TelteNorU;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace pribeNor.Tests;

// One run of the app as a user starts it: the EvThing broker, the telteNorU and Swedbank Pay stand-ins on 127.0.0.1,
// and the app on the phone stand-in pointed at them.
sealed class AppRun : IAsyncDisposable
{
    public const string Broker = "127.0.0.1";
    public const string Unreachable = "127.0.0.2";
    public const string PayToken = "test-token";

    /// <summary>
    /// Index just past the last alert WaitAlert returned, so each call looks only at alerts shown
    /// after it; it starts at 0 for each run.
    /// </summary>
    int seenAlerts;

    public TelteNorUServer Server { get; private set; }
    public SwedbankPayStandIn Pay { get; private set; }

    /// <summary>
    /// evThing is only the broker host handed to the app, so AppRun.Unreachable makes the app's
    /// MQTT fail while the telteNorU server still uses Broker. payToken likewise reaches only the
    /// app: the payment server always gets PayToken.
    /// </summary>
    public static async Task<AppRun> StartAsync(string evThing = Broker, string payToken = PayToken)
    {
        // The broker is brought up before the telteNorU server, which is started with Broker as
        // its MQTT host.
        EnsureBroker();
        var run = new AppRun
        {
            Server = await TelteNorUServer.StartAsync("http://127.0.0.1:0", Broker),
            Pay = await SwedbankPayStandIn.StartAsync("http://127.0.0.1:0", PayToken),
        };
        // Resets statics that an earlier test may have changed, such as the permission refusals
        // set by the BLE tests.
        Phone.PermissionsGranted = true;
        Phone.RefusedPermissions.Clear();
        Phone.Location = null;
        Plugin.BLE.BluetoothRadio.InRange.Clear();
        Phone.Start(typeof(App).Assembly, new Dictionary<string, string>
        {
            ["telteNorUhttpwPort"] = run.Server.BaseAddress,
            ["EvThing"] = evThing,
            ["SwedbankPayUrl"] = run.Pay.BaseAddress,
            ["SwedbankPayToken"] = payToken,
            ["SwedbankPayPayeeId"] = "test-payee",
        });
        return run;
    }

    public async ValueTask DisposeAsync()
    {
        // The app is stopped first so that it sends nothing more to servers that are being
        // disposed.
        Phone.Stop();
        await Server.DisposeAsync();
        await Pay.DisposeAsync();
    }

    public void Login(string username = "alice", string password = "alice-pass")
    {
        Phone.Type("UsernameEntry", username);
        Phone.Type("PasswordEntry", password);
        Phone.Tap("Login");
    }

    // A logged-in user opens Engineer mode from the flyout
    public void EnterEngineerMode()
    {
        Login();
        Assert.True(WaitScreen("[HomePage]"));
        Phone.Go("EngineerPage");
        EngineerLogin();
    }

    public static void EngineerLogin()
    {
        Phone.Type("UsernameEntry", "<ENGINEER_USERNAME>");
        Phone.Type("PasswordEntry", "<ENGINEER_PASSWORD>");
        Phone.Tap("Login");
        Assert.True(WaitScreen("[EngineerHomepage]"));
    }

    /// <summary>
    /// Devices are named "charge_points/" plus the MAC; this returns null for an unknown MAC.
    /// </summary>
    public Device Device(string mac) => Server.State.FindDeviceByName("charge_points/" + mac);

    /// <summary>
    /// Returns false on timeout instead of throwing, so callers wrap it in Assert.True.
    /// </summary>
    public static bool WaitScreen(string text, int seconds = 10) =>
        Phone.WaitUntil(() => Phone.Screen().Contains(text), TimeSpan.FromSeconds(seconds));

    // The message of the next alert with that title
    public string WaitAlert(string title, int seconds = 15)
    {
        string message = null;
        Phone.WaitUntil(() =>
        {
            var alerts = Phone.Alerts.ToList();
            // The search starts at seenAlerts, and seenAlerts then moves past the match. With
            // alerts [Error, Finished, Error] and seenAlerts 1, waiting for "Error" finds index 2
            // and sets seenAlerts to 3. Earlier alerts with other titles are skipped for later
            // calls too.
            var index = alerts.FindIndex(seenAlerts, a => a.Title == title);
            if (index >= 0)
            {
                message = alerts[index].Message;
                seenAlerts = index + 1;
            }
            return index >= 0;
        }, TimeSpan.FromSeconds(seconds));
        Assert.True(message != null, $"no alert {title}; alerts: {string.Join(", ", Phone.Alerts.Select(a => a.Title))}");
        return message;
    }

    // Clicks every visible button with that text on the current page
    public static void ClickAll(string text) => Phone.Invoke(() =>
    {
        // Recurses through LogicalChildren inside Phone.Invoke. An invisible element returns
        // before its children are visited, so whole hidden subtrees are skipped.
        void Click(Element element)
        {
            if (element is VisualElement { IsVisible: false })
                return;
            if (element is Button button && button.Text == text)
                button.SendClicked();
            foreach (var child in element.LogicalChildren)
                Click(child);
        }
        Click(Phone.CurrentPage);
    });

    static void EnsureBroker()
    {
        if (Listening(1883))
            return;
        var dir = AppContext.BaseDirectory;
        // Walks up from the test output directory until a folder holding stubs/mosquitto.conf is
        // found.
        while (!File.Exists(Path.Combine(dir, "stubs", "mosquitto.conf")))
            dir = Path.GetDirectoryName(dir);
        // -d makes mosquitto daemonize, so WaitForExit returns once it has forked. The loop then
        // polls up to 50 times at 100 ms, about 5 s, until the port accepts connections.
        Process.Start("mosquitto", $"-d -c {Path.Combine(dir, "stubs", "mosquitto.conf")}").WaitForExit();
        for (var i = 0; i < 50 && !Listening(1883); i++)
            Thread.Sleep(100);
    }

    static bool Listening(int port)
    {
        try
        {
            // A completed TCP connect is taken as proof that something listens on the port.
            using var client = new TcpClient(Broker, port);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }
}
