/*
 * Each test starts its own AppRun, logs in, opens one charger and taps StartTransactionN and
 * StopTransactionN. It checks both what the screen shows and what the server's State records. The
 * variants cover the user and engineer terminals, and a reachable versus unreachable broker, which
 * the app records in its MQTTConnection preference. They also cover failure paths: an inactive
 * charger that makes a command time out, a stale JWT, a renewed device access token and an
 * unreadable charger list. Server objects are changed only while holding State.Gate, because the
 * server reads them under that lock.
 */
using System.Text.RegularExpressions;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using pribeNor.Models;

namespace pribeNor.Tests;

// Start and stop charging per port, in the user terminal and the engineer terminal
public class ChargingTests
{
    [Fact]
    public async Task UserTerminal_WithTheBrokerUnreachable_ReadsStatusesOverHttp_StartsAndStops()
    {
        // With the broker unreachable, the app has to read port statuses over HTTP, which the
        // preference checked below confirms.
        await using var run = await AppRun.StartAsync(evThing: AppRun.Unreachable);
        run.Login();
        Assert.True(AppRun.WaitScreen("charge_points/A4CF12B8E002"));

        Phone.Tap("charge_points/A4CF12B8E002");

        Assert.True(AppRun.WaitScreen("Port 1, Status: Preparing"));
        Assert.Equal("false", Microsoft.Maui.Storage.Preferences.Get("MQTTConnection", ""));
        // For this charger only port 1 is expected on screen.
        Assert.DoesNotContain("#Port2Grid", Phone.Screen());
        Phone.Tap("StartTransaction1");
        // The confirmation text carries the user name and the charger id without its
        // "charge_points/" prefix.
        Assert.Contains("Laddning Startad!\nAnvändare:alice\nLaddpunkt:A4CF12B8E002", run.WaitAlert("Charging!"));
        Assert.True(AppRun.WaitScreen("Port 1, Status: Charging"));
        Phone.Tap("StopTransaction1");
        var receipt = run.WaitAlert("Finished!");
        // Single also asserts that exactly one transaction was recorded.
        var transaction = run.Server.State.Transactions.Single();
        Assert.False(transaction.Open);
        Assert.Contains("Laddpunkt:A4CF12B8E002\nTid :", receipt);
        Assert.Contains("Pris per kWh:2.75\nkWh:", receipt);
    }

    [Fact]
    public async Task UserTerminal_WithTheBroker_ReadsStatusesOverMqtt_StartsAndStopsPort2()
    {
        await using var run = await AppRun.StartAsync();
        run.Login("bob", "bob-pass");
        Assert.True(AppRun.WaitScreen("charge_points/A4CF12B8E003"));

        Phone.Tap("charge_points/A4CF12B8E003");

        Assert.True(AppRun.WaitScreen("Port 2, Status: Preparing"));
        Assert.Equal("true", Microsoft.Maui.Storage.Preferences.Get("MQTTConnection", ""));
        Phone.Tap("StartTransaction2");
        run.WaitAlert("Charging!");
        // Single confirms that the one recorded transaction is on port 2, the port that was
        // tapped.
        Assert.Equal(2, run.Server.State.Transactions.Single().ConnectorId);
        Phone.Tap("StopTransaction2");
        run.WaitAlert("Finished!");
        Assert.False(run.Server.State.Transactions.Single().Open);

        // A start that times out does not confirm the next command
        var charger = run.Device("A4CF12B8E003");
        // With the charger inactive, the test expects the start tapped next to get no confirmation
        // and to end in the Timedout! alert, which takes up to 40 s.
        lock (run.Server.State.Gate)
            charger.Active = false;
        Phone.Tap("StartTransaction1");
        run.WaitAlert("Timedout!", 40);
        lock (run.Server.State.Gate)
            charger.Active = true;
        // The server starts this transaction itself, so the Stop button can only appear if the app
        // picks up the new status from the broker.
        var transaction = run.Server.Chargers.Start(charger, 1, "TAG1");
        Assert.True(AppRun.WaitScreen("#StopTransaction1 \"Stop Charge\"\n"));
        lock (run.Server.State.Gate)
            charger.Active = false;
        // The charger is inactive again, so this stop must not be confirmed. After 3 s there must
        // still be only the one Finished! alert from the earlier stop, and the transaction must
        // still be open. A late answer to the timed-out start must not count as the stop's
        // confirmation.
        Phone.Tap("StopTransaction1");
        Thread.Sleep(3000);
        Assert.Single(Phone.Alerts, a => a.Title == "Finished!");
        Assert.True(transaction.Open);
    }

    [Fact]
    public async Task EngineerTerminal_ChargerWithPortServices_GoesThroughTheDatabase_AndShowsKwh()
    {
        await using var run = await AppRun.StartAsync();
        run.EnterEngineerMode();
        Phone.Tap("All ChargePoints");
        Assert.True(AppRun.WaitScreen("charge_points/A4CF12B8E001"));
        Phone.Tap("charge_points/A4CF12B8E001");
        Assert.True(AppRun.WaitScreen("Status Method: MQTT"));
        Assert.True(AppRun.WaitScreen("Port 1, Status: Preparing"));

        Phone.Tap("StartTransaction1");

        Assert.True(AppRun.WaitScreen("Transaction Success!"));
        Assert.True(AppRun.WaitScreen("Port 1, Status: Charging"));
        var transaction = run.Server.State.Transactions.Single();
        // The engineer terminal sends TAG123 for this charger, while the other engineer test
        // expects "string".
        Assert.Equal("TAG123", transaction.IdTag);
        // Waits until the shown energy is above zero. Kwh is PowerKw times elapsed hours rounded
        // to 3 places, so at 11 kW it reaches 0.001 after about 0.16 s.
        Assert.True(WaitChargedKwh(1));
        Assert.True(AppRun.WaitScreen("#StopTransaction1 \"Stop Charge\"\n"));
        Phone.Tap("StopTransaction1");
        // Polls the server-side transaction until the server has closed it.
        Assert.True(Phone.WaitUntil(() => !transaction.Open, TimeSpan.FromSeconds(10)));
        Assert.True(AppRun.WaitScreen("Port 1, Status: Finishing"));
        // Once StopTime is set, Kwh no longer changes, so its invariant-culture text, with a dot
        // for decimals, must match the screen exactly.
        Assert.True(AppRun.WaitScreen("Port 1: " + transaction.Kwh.ToString(System.Globalization.CultureInfo.InvariantCulture) + " kWh", 15));

        // Pay has to open the payment page, and after Back the second port must still be
        // startable.
        Phone.Tap("Pay");
        Assert.True(AppRun.WaitScreen("[InitiatePayment]"));
        Phone.Back();
        Assert.True(AppRun.WaitScreen("#StartTransaction2 \"Start Charge\"\n"));
        Phone.Tap("StartTransaction2");
        Assert.True(AppRun.WaitScreen("Port 2, Status: Charging"));
        Assert.True(WaitChargedKwh(2));
    }

    [Fact]
    public async Task EngineerTerminal_ChargerWithoutPortServices_GoesOverMqtt_TogglesUseCloud_SendsWsUri()
    {
        await using var run = await AppRun.StartAsync();
        run.EnterEngineerMode();
        Phone.Tap("All ChargePoints");
        Assert.True(AppRun.WaitScreen("charge_points/A4CF12B8E002"));
        Phone.Tap("charge_points/A4CF12B8E002");
        Assert.True(AppRun.WaitScreen("Status Method: MQTT"));
        Assert.DoesNotContain("Port 2", Phone.Screen());

        Phone.Tap("StartTransaction1");
        Assert.True(AppRun.WaitScreen("Transaction Success!"));
        var transaction = run.Server.State.Transactions.Single();
        Assert.Equal("string", transaction.IdTag);
        Assert.True(AppRun.WaitScreen("#StopTransaction1 \"Stop Charge\"\n"));
        // The saved JWT is replaced with "expired" so that the stop fails. The test expects an
        // Error! alert and no spinner left on screen, then restores the token and retries the
        // stop.
        var session = Preferences.Get("JWTToken", "");
        Preferences.Set("JWTToken", "expired");
        Phone.Tap("StopTransaction1");
        run.WaitAlert("Error!");
        Assert.DoesNotContain("ActivityIndicator", Phone.Screen());
        Preferences.Set("JWTToken", session);
        Assert.True(AppRun.WaitScreen("#StopTransaction1 \"Stop Charge\"\n"));
        Phone.Tap("StopTransaction1");
        Assert.True(Phone.WaitUntil(() => !transaction.Open, TimeSpan.FromSeconds(10)));
        Assert.True(AppRun.WaitScreen("Transaction Success!"));

        // Toggle has to flip the server's UseCloud, and the page then shows the new value in a
        // label.
        var useCloud = run.Device("A4CF12B8E002").UseCloud;
        Phone.Tap("Toggle");
        Assert.True(Phone.WaitUntil(() => run.Device("A4CF12B8E002").UseCloud != useCloud, TimeSpan.FromSeconds(5)));
        Assert.True(AppRun.WaitScreen($"Label \"{run.Device("A4CF12B8E002").UseCloud}\""));
        Phone.Type("WSSteeringLabel", "ws://127.0.0.1:9000/ocpp");
        Phone.Tap("Submit");
        Assert.True(Phone.WaitUntil(() => run.Device("A4CF12B8E002").OcppUri == "ws://127.0.0.1:9000/ocpp", TimeSpan.FromSeconds(5)));
        // After the entry is cleared, the screen is expected to show the URI just submitted, in
        // parentheses.
        Phone.Type("WSSteeringLabel", "");
        Assert.True(AppRun.WaitScreen("Entry \"(ws://127.0.0.1:9000/ocpp)\""));
    }

    [Fact]
    public async Task EngineerTerminal_WithTheBrokerUnreachable_ReadsStatusesOverHttp()
    {
        await using var run = await AppRun.StartAsync(evThing: AppRun.Unreachable);
        run.EnterEngineerMode();
        Phone.Tap("All ChargePoints");
        Assert.True(AppRun.WaitScreen("charge_points/A4CF12B8E002"));

        Phone.Tap("charge_points/A4CF12B8E002");

        Assert.True(AppRun.WaitScreen("Status Method: HTTP"));
        Assert.True(AppRun.WaitScreen("#StartTransaction1 \"Start Charge\"\n"));
        Assert.DoesNotContain("Port 2", Phone.Screen());
        // Changing the token under Gate makes the app's HTTP status reads with the old token fail,
        // because the server finds devices by AccessToken. The test expects an Error! alert.
        lock (run.Server.State.Gate)
            run.Device("A4CF12B8E002").AccessToken = "renewed";
        run.WaitAlert("Error!");
    }

    [Fact]
    public async Task AllChargePoints_WhenTheListCannotBeRead_SaysSo()
    {
        await using var run = await AppRun.StartAsync();
        run.EnterEngineerMode();
        // The stale token makes reading the charge-point list fail.
        Preferences.Set("JWTToken", "expired");

        Phone.Tap("All ChargePoints");

        Assert.Contains("Could not load the charge points!", run.WaitAlert("Error!"));
    }

    // The engineer terminal shows energy above zero for the port
    static bool WaitChargedKwh(int port) =>
        Phone.WaitUntil(() => Regex.IsMatch(Phone.Screen(), $@"Port {port}: [\d.]*[1-9][\d.]* kWh"), TimeSpan.FromSeconds(25));
}
