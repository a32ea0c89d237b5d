/*
 * Tests the engineer features: refused logins, the tiles, and the charge-point list. They also
 * cover the connection test against a reachable and an unreachable broker, and BLE search driven
 * by BluetoothRadio.InRange and the phone's permissions. Wi-Fi connect and disconnect are checked
 * through Android's WifiManager, as are charger configuration posting an alias and location, and
 * ChargePointService with TopicTree. All tests but the Wi-Fi one start their own AppRun.
 */
using Android.Net.Wifi;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Storage;
using pribeNor.Services.Bluetooth;
using pribeNor.Services.MQTT.ChargePointService;
using telteNor.Droid;

namespace pribeNor.Tests;

// Engineer mode: login, the tiles, charge points, server connections, BLE and charger configuration
public class EngineerTests
{
    [Fact]
    public async Task EngineerLogin_RefusesWrongCredentials_AndListsOnlyActiveChargePoints()
    {
        await using var run = await AppRun.StartAsync();
        run.Login();
        Assert.True(AppRun.WaitScreen("[HomePage]"));
        Phone.Go("EngineerPage");
        Phone.Type("UsernameEntry", "engineer");
        Phone.Type("PasswordEntry", "guess");
        Phone.Tap("Login");
        // Wrong credentials must give the alert and leave the engineer login page showing.
        run.WaitAlert("Not Authorized");
        Assert.Contains("[EngineerLoginpage]", Phone.Screen());

        AppRun.EngineerLogin();
        Phone.Tap("WiFi");
        run.WaitAlert("Not Implemented");
        Phone.Tap("All ChargePoints");

        // Waits for one entry to appear, then checks the whole list. The asserts expect an
        // inactive charger and anything named Gateway to be left out.
        Assert.True(AppRun.WaitScreen("charge_points/A4CF12B8E005"));
        var list = Phone.Screen();
        Assert.Contains("charge_points/A4CF12B8E003", list);
        Assert.DoesNotContain("charge_points/A4CF12B8E004", list);
        Assert.DoesNotContain("Gateway", list);
    }

    /// <summary>
    /// Each row gives the broker host for the app, the label expected for it and the Evthing result
    /// expected in the alert. telteNorU is expected connected in both rows.
    /// </summary>
    [Theory]
    [InlineData(AppRun.Broker, "EvThing Server : Connected", "true")]
    [InlineData(AppRun.Unreachable, "EvThing Server : Failed", "false")]
    public async Task ServerConnections_TestsTelteNorUAndEvThing(string evThing, string label, string result)
    {
        await using var run = await AppRun.StartAsync(evThing);
        run.EnterEngineerMode();

        Phone.Tap("Server Connections");

        Assert.True(AppRun.WaitScreen(label));
        Assert.Contains("telteNor Server : Connected", Phone.Screen());
        Assert.True(AppRun.WaitScreen("#MQTTButton \"Test Connection\"\n"));
        Phone.Tap("Test Connection");
        Assert.Equal("telteNorU:true\nEvthing:" + result, run.WaitAlert("Connection Results!"));
    }

    [Fact]
    public async Task BleSearch_ListsTheDevicesInRange_AndNothingWithoutPermission()
    {
        await using var run = await AppRun.StartAsync();
        // StartAsync clears InRange, so the devices are added after it and before the page is
        // opened.
        Plugin.BLE.BluetoothRadio.InRange.AddRange(new[] { "Charger-A", "Charger-B" });
        run.EnterEngineerMode();

        Phone.Tap("BLE");

        Assert.True(AppRun.WaitScreen("#BLESearchLabel \"Device(s) found\""));
        Assert.Contains("Label \"Charger-A\"", Phone.Screen());
        Assert.Contains("Label \"Charger-B\"", Phone.Screen());
        Phone.Back();
        // The search is repeated with all permissions refused, then with only Bluetooth refused;
        // both must show the refusal label and no devices.
        Phone.PermissionsGranted = false;
        Phone.Tap("BLE");
        Assert.True(AppRun.WaitScreen("#BLESearchLabel \"Local Permission Refused\""));
        Assert.DoesNotContain("Charger-A", Phone.Screen());
        Phone.Back();
        Phone.PermissionsGranted = true;
        Phone.RefusedPermissions.Add(nameof(Permissions.Bluetooth));
        Phone.Tap("BLE");
        Assert.True(AppRun.WaitScreen("#BLESearchLabel \"Local Permission Refused\""));
    }

    [Fact]
    public async Task BleSearch_SearchedTwice_ListsEachDeviceOnce()
    {
        await using var run = await AppRun.StartAsync();
        Plugin.BLE.BluetoothRadio.InRange.Add("Charger-A");
        // The same DeviceSearch is searched twice, and the second result must still hold the
        // device only once.
        var search = new DeviceSearch();

        await search.BLEDeviceSearch();
        Assert.Equal(new[] { "Charger-A" }, (await search.BLEDeviceSearch()).Select(d => d.Name));
    }

    [Fact]
    public async Task WifiDisconnect_LeavesAnotherNetworksConnection()
    {
        var wifi = (WifiManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.WifiService);
        await new WifiConnector().ConnectToWifiNetwork("Charger-AP", "charger-pass");
        await new WifiConnector().ConnectToWifiNetwork("Home", "home-pass");

        // Disconnecting a network that is not the current one returns false and keeps Home
        // connected. The SSID comes back in quotes, as Android reports it.
        Assert.False(new WifiDisconnector().DisconnectWifiNetwork("Charger-AP"));
        Assert.Equal("\"Home\"", wifi.ConnectionInfo.SSID);
        // Disconnecting the current network returns true and leaves no connection info.
        Assert.True(new WifiDisconnector().DisconnectWifiNetwork("Home"));
        Assert.Null(wifi.ConnectionInfo);
    }

    [Fact]
    public async Task ChargerConfiguration_PostsAliasAndPosition_UnknownMacAndNoPositionAlert()
    {
        await using var run = await AppRun.StartAsync();
        run.EnterEngineerMode();
        Phone.Tap("Charger Configuration");
        Phone.Type("NameMAC", "A4CF12B8E003");
        Phone.Type("NameAlias", "Ekhagen 1");

        Phone.Tap("Submit");
        // With no location set, submitting fails. The test then sets one and waits for the Submit
        // button to come back before tapping again.
        Assert.Equal("Unable to get location", run.WaitAlert("Error"));
        Phone.Location = new Location(59.3293, 18.0686);
        Assert.True(AppRun.WaitScreen("#SubmitButton \"Submit\"\n"));
        Phone.Tap("Submit");

        run.WaitAlert("Result SUCCESS");
        var attributes = run.Device("A4CF12B8E003").ClientAttributes;
        Assert.Equal("Ekhagen 1", attributes["alias"].ToString());
        // Attributes are stored as JsonNode, so the number is read with an explicit double cast.
        Assert.Equal(59.3293, (double)attributes["latitude"]);
        Assert.Equal(18.0686, (double)attributes["longitude"]);
        Phone.Type("NameMAC", "FFFFFFFFFFFF");
        Phone.Tap("Submit");
        Assert.StartsWith("MAC Adress: (FFFFFFFFFFFF) not found", run.WaitAlert("MAC not found"));
    }

    [Fact]
    public async Task ChargePointService_CollectsTheBrokersMessages_AndTopicTreeFindsThem()
    {
        await using var run = await AppRun.StartAsync();
        // Sets the broker host in the EvThing preference, because this service is built directly
        // rather than through the app's pages.
        Preferences.Set("EvThing", AppRun.Broker);
        var service = new ChargePointService();

        await service.ConnectAsync();

        const string topic = "Belrolio/A4CF12B8E001/port1/ocpp_status";
        // ToList takes a snapshot because messages can arrive while the list is being read.
        Assert.True(Phone.WaitUntil(() => service.Messages.ToList().Any(m => m.Topic == topic), TimeSpan.FromSeconds(5)));
        var tree = new TopicTree();
        foreach (var message in service.Messages.ToList())
            tree.AddTopic(message.Topic, message.Message);
        Assert.Equal("Preparing", tree.FindNode(topic).Value);
        // A topic under a port the charger does not report has no node, so FindNode returns null.
        Assert.Null(tree.FindNode("Belrolio/A4CF12B8E001/port3/ocpp_status"));
    }
}
