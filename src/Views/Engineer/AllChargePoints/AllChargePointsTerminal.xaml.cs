/*
 * Shows one charge point's two connectors, lets the user start and stop charging sessions
 * remotely, and edits two charger settings over MQTT. OnAppearing starts MQTT subscriptions and
 * several loops without awaiting them. CheckForStatusMethod waits for the MQTT service to report
 * whether it connected and whether port 2 exists, and falls back to HTTP polling if it did not
 * connect. It then starts a 250 ms loop that derives button states from the port statuses kept in
 * ChargePointTerminalModel's static fields. Button handlers send commands through
 * CombinedButtonMethod, which races a 60 s countdown against a watcher waiting for the port status
 * to change.
 */
using pribeNor.Models;
using pribeNor.Services.HTTP;
using pribeNor.Services.MQTT;
using pribeNor.Services.MQTT.ChargePointService;
using pribeNor.Views.Payment;
using MQTTnet;
using MQTTnet.Client;

namespace pribeNor.Views.Engineer.AllChargePoints;

public partial class AllChargePointsTerminal : ContentPage
{
    /// <summary>
    /// Its Name must begin with "charge_points/", because every id used below is made by cutting
    /// that prefix off; for example "charge_points/CP7" gives "CP7". A shorter Name makes Substring
    /// throw.
    /// </summary>
    DeviceInfo device;
    /// <summary>
    /// Stored in Preferences under the key "Status", so the value is shared by all instances and
    /// kept between app runs; it reads as "" until it has been set. OnAppearing copies it into
    /// TransactionStatus.
    /// </summary>
    public static string Status
    {
        get
        {
            return Preferences.Get("Status", "");
        }
        set
        {
            Preferences.Set("Status", value);
        }
    }
    HTTPService httpService = new HTTPService();
    /// <summary>
    /// Cancels the HTTP polling loop and the button timer loop. OnAppearing replaces it because a
    /// cancelled source cannot be reset.
    /// </summary>
    private CancellationTokenSource ButtonUpdateTimerCancellationToken = new CancellationTokenSource();
    MQTTService mqttService = new MQTTService();
    ServerConnectionModels serverConnectionModels = new ServerConnectionModels();
    /// <summary>
    /// Snapshots copied from the model by StatusCheck; that copy turns null into "".
    /// </summary>
    string port1status = "";
    string port2status = "";
    private string accesstoken = "";
    const string status = "";
    /// <summary>
    /// Shared by the countdown, the watcher and CombinedButtonMethod, and also by every instance of
    /// the page because it is static. CombinedButtonMethod resets it to false when it ends.
    /// </summary>
    private static bool RPCConfirmation;
    private bool StatusLoading = true;
    /// <summary>
    /// While a command is in flight, ButtonUpdate keeps all four transaction buttons disabled.
    /// </summary>
    private bool ButtonPressed = false;
    /// <summary>
    /// UpdateKwH does not take the cancellation token, so it only stops through this flag.
    /// </summary>
    private bool StopLoops = false;
    /// <summary>
    /// An empty value means the matching kWh label is left as it is.
    /// </summary>
    private string Port1KwH = "";
    private string Port2KwH = "";
    public AllChargePointsTerminal(DeviceInfo Device)
    {
        InitializeComponent();
        device = Device;
    }
    /// <summary>
    /// Returning false lets navigation go back. If stopping the services throws, it returns true
    /// and the page stays open.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        try
        {
            mqttService.GetPortStatusOnChargerStop();
            ButtonUpdateTimerCancellationToken.Cancel();
            return false; // Return false to allow going back
        }
        catch (Exception)
        {
            DisplayAlert("Error!", "Fatal error\nCould not cancel async services!\nTo save resources on you phone please close the APP entirely in background processes(swipe up or press square on Android)!", "OK");
            return true;
        }
    }
    protected override void OnAppearing()
    {
        base.OnAppearing();
        LoadingOverlay.IsVisible = true;
        // Cleared so that CheckForStatusMethod waits for fresh values from this visit instead of
        // acting on the previous visit's result.
        ChargePointTerminalModel.MQTTConnection = "";
        ChargePointTerminalModel.Port2exists = "";
        // These three calls are not awaited. The subscriptions run on MQTTService's static _cts
        // token, not on this page's token, so cancelling the page token does not stop them.
        mqttService.GetPortStatusOnChargerAsync(device.Name.Substring("charge_points/".Length));
        mqttService.UseCloudSubscribe(device.Name.Substring("charge_points/".Length), MQTTService._cts.Token);
        mqttService.WSSteeringSubscribe(device.Name.Substring("charge_points/".Length), MQTTService._cts.Token);
        DeviceName.Text = device.Name;
        TransactionStatus.Text = Status;
        ChargePointTerminalModel.Port1Status = "Loading..";
        ChargePointTerminalModel.Port2Status = "Loading..";
        ButtonUpdateTimerCancellationToken = new CancellationTokenSource(); // The last one was cancelled when the page disappeared
        // Not awaited, so it returns at its first await and the rest of OnAppearing continues at
        // once. The overlay is therefore hidden before the status method is known.
        CheckForStatusMethod(ButtonUpdateTimerCancellationToken.Token);
        StatusCheck();
        // Reset before UpdateKwH starts; otherwise a page that is opened again would exit that
        // loop on its first check.
        StopLoops = false;
        UpdateKwH();
        LoadingOverlay.IsVisible = false;
    }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        try
        {
            mqttService.GetPortStatusOnChargerStop();
            ButtonUpdateTimerCancellationToken.Cancel();
            StopLoops = true;
        }
        catch (Exception)
        {
            DisplayAlert("Error!", "Fatal error\nCould not cancel async services!\nTo save resources on you phone please close the APP entirely in background processes(swipe up or press square on Android)!", "OK");
        }
    }
    /// <summary>
    /// Polls every 500 ms. "false" starts HTTP polling; "true" with Port2exists "true" keeps port
    /// 2; "true" with "false" hides port 2. Any other pair, such as "true" with "", keeps it
    /// waiting. If the page disappears during the delay, the cancellation ends the method, so the
    /// button timer is never started.
    /// </summary>
    private async Task CheckForStatusMethod(CancellationToken cancellationToken)
    {
        StartLoading1.IsRunning = true;
        StartLoading1.IsVisible = true;
        StartLoading2.IsRunning = true;
        StartLoading2.IsVisible = true;
        StartTransaction1.IsEnabled = false;
        StopTransaction1.IsEnabled = false;
        StartTransaction2.IsEnabled = false;
        StopTransaction2.IsEnabled = false;
        while (true)
        {
            if (ChargePointTerminalModel.MQTTConnection == "false")
            {
                HTTPStatus(ButtonUpdateTimerCancellationToken.Token);
                StatusMethod.Text = "Status Method: HTTP";
                break;
            }
            if (ChargePointTerminalModel.MQTTConnection == "true" && ChargePointTerminalModel.Port2exists == "true")
            {
                StatusMethod.Text = "Status Method: MQTT";
                break;
            }
            if (ChargePointTerminalModel.MQTTConnection == "true" && ChargePointTerminalModel.Port2exists == "false")
            {
                StatusMethod.Text = "Status Method: MQTT";
                Port2Grid.IsVisible = false;
                break;
            }
            await Task.Delay(500, cancellationToken);
        }
        // The button timer starts only after the source of port status is settled, so the buttons
        // stay disabled until then.
        ButtonUpdateTimer(ButtonUpdateTimerCancellationToken.Token);
        StartLoading1.IsRunning = false;
        StartLoading1.IsVisible = false;
        StartLoading2.IsRunning = false;
        StartLoading2.IsVisible = false;
    }

    /// <summary>
    /// Gets an access token once, then reads both connector status attributes every second. Element
    /// [1] of a GetAttributes result is used as the value. An empty result for connector 2 hides
    /// the port 2 grid. Cancellation ends the loop silently; any other exception shows an alert and
    /// ends polling.
    /// </summary>
    private async void HTTPStatus(CancellationToken cancellationToken)
    {
        try
        {
            string accesstoken = await httpService.GetAccessToken(device.Id);
            while (true)
            {
                ChargePointTerminalModel.Port1Status = (await httpService.GetAttributes(accesstoken, "Connector1Status"))[1];
                var attributeResult = await httpService.GetAttributes(accesstoken, "Connector2Status");
                if (attributeResult.Count == 0) {
                    Port2Grid.IsVisible = false;
                } else {
                    ChargePointTerminalModel.Port2Status = attributeResult[1];
                }
                await Task.Delay(1000, cancellationToken);
            }
        }
        catch (TaskCanceledException)
        {
            // The page disappeared
        }
        catch (Exception)
        {
            await DisplayAlert("Error!", "Could not read the port statuses!\nLeave the terminal and open it again!", "OK");
        }

    }
    /// <summary>
    /// Called every 250 ms without being awaited; any exception is swallowed. For each port,
    /// "Charging" enables only Stop, "Preparing" enables only Start and clears the kWh text, and
    /// any other status disables both and clears the kWh text.
    /// </summary>
    private async void ButtonUpdate()
    {
        try
        {
            await UpdatePortsStatus();
            if (ButtonPressed)
            {
                StartTransaction1.IsEnabled = false;
                StopTransaction1.IsEnabled = false;
                StartTransaction2.IsEnabled = false;
                StopTransaction2.IsEnabled = false;
            }
            else
            {
                await StatusCheck();
                if (port1status == "Charging")
                {
                    StartTransaction1.IsEnabled = false;
                    StopTransaction1.IsEnabled = true;
                }
                else if (port1status == "Preparing")
                {
                    StartTransaction1.IsEnabled = true;
                    StopTransaction1.IsEnabled = false;
                    Port1KwH = "";
                }
                else
                {
                    StartTransaction1.IsEnabled = false;
                    StopTransaction1.IsEnabled = false;
                    Port1KwH = "";
                }
                if (port2status == "Charging")
                {
                    StartTransaction2.IsEnabled = false;
                    StopTransaction2.IsEnabled = true;
                }
                else if (port2status == "Preparing")
                {
                    StartTransaction2.IsEnabled = true;
                    StopTransaction2.IsEnabled = false;
                    Port2KwH = "";
                }
                else
                {
                    StartTransaction2.IsEnabled = false;
                    StopTransaction2.IsEnabled = false;
                    Port2KwH = "";
                }
            }
            // Refreshed on every tick so these controls follow the values delivered by the MQTT
            // subscriptions.
            UseCloudLabel.Text = ChargePointTerminalModel.UseCloud;
            WSSteeringLabel.Placeholder = ChargePointTerminalModel.WSSteering;
        }
        catch
        {
        }
    }
    /// <summary>
    /// Contains no await and so completes synchronously. A null status becomes "", which falls into
    /// ButtonUpdate's final else branch.
    /// </summary>
    private async Task StatusCheck()
    {
        string id = device.Name.Substring("charge_points/".Length);

        port1status = ChargePointTerminalModel.Port1Status;
        port2status = ChargePointTerminalModel.Port2Status;
        if (port1status == null)
        {
            port1status = "";
        }
        if (port2status == null)
        {
            port2status = "";
        }
    }
    /// <summary>
    /// Runs until the token is cancelled. ButtonUpdate is not awaited, so one update can still be
    /// running when the next one starts.
    /// </summary>
    private async Task ButtonUpdateTimer(CancellationToken cancellationToken)
    {
        try
        {
            while (true)
            {
                ButtonUpdate();
                await Task.Delay(250, cancellationToken);
            }
        }
        catch (TaskCanceledException)
        {
            // Handle the cancellation of the task
        }
    }
    /// <summary>
    /// Each pass gets a new access token. For each port it asks the "getTransactionKwh" script for
    /// the energy of that port's current transaction id. StopLoops is checked after each await, so
    /// a page left during a request does not write its labels. Exceptions are swallowed and the
    /// loop goes on.
    /// </summary>
    private async Task UpdateKwH()
    {
        while (true)
        {
            if (StopLoops)
            {
                break;
            }
            try
            {
                string accesstoken = await httpService.GetAccessToken(device.Id);
                // True in every state except Preparing, and also while a command keeps the buttons
                // disabled. The transaction id comes from the attribute named by
                // PortTransactionId1.
                if (StartTransaction1.IsEnabled == false || ChargePointTerminalModel.Port1Status == "Charging")
                {
                    string TransactionId = (await httpService.GetAttributes(accesstoken, ChargePointTerminalModel.PortTransactionId1))[1];
                    var data = new
                    {
                        TransactionId
                    };
                    var datajson = await httpService.ScriptCallAsync(accesstoken, "getTransactionKwh", data, 2);
                    if (StopLoops)
                    {
                        break;
                    }
                    Port1KwH = datajson.ToString();
                }
                else if (StartTransaction1.IsEnabled == true)
                {
                    if (StopLoops)
                    {
                        break;
                    }
                    // A port that is ready to start shows 0.00 kWh.
                    Port1KwH = "0.00";
                }
                if (StartTransaction2.IsEnabled == false || ChargePointTerminalModel.Port2Status == "Charging")
                {
                    string TransactionId2 = (await httpService.GetAttributes(accesstoken, ChargePointTerminalModel.PortTransactionId2))[1];
                    var data2 = new
                    {
                        TransactionId = TransactionId2
                    };
                    var datajson2 = await httpService.ScriptCallAsync(accesstoken, "getTransactionKwh", data2, 2);
                    if (StopLoops)
                    {
                        break;
                    }
                    Port2KwH = datajson2.ToString();
                }
                if (StartTransaction2.IsEnabled == true)
                {
                    if (StopLoops)
                    {
                        break;
                    }
                    Port2KwH = "0.00";
                }
                if (StopLoops)
                {
                    break;
                }
                // An empty value leaves the previous label text in place.
                if (Port1KwH != "")
                {
                    Port1KwHLabel.Text = ("Port 1: " + Port1KwH + " kWh");
                }
                if (Port2KwH != "")
                {
                    Port2KwHLabel.Text = ("Port 2: " + Port2KwH + " kWh");
                }
            }
            catch
            {

            }
            // This delay cannot be cancelled, so after the page is left the loop can run for up to
            // about 10 s before it sees StopLoops.
            await Task.Delay(10000);
        }
    }
    /// <summary>
    /// ButtonPressed keeps the timer from enabling any button while the command runs. Afterwards
    /// the flag is cleared and ButtonUpdate refreshes the buttons at once.
    /// </summary>
    private async void StartTransaction1_Clicked(object sender, EventArgs e)
    {
        try
        {
            ButtonPressed = true;
            StartLoading1.IsRunning = true;
            StartLoading1.IsVisible = true;
            var Parameters = new
            {
                idTag = "TAG123",
                connectorId = 1
            };
            await CombinedButtonMethod(1, "RemoteStartTransaction", Parameters);
            ButtonPressed = false;
            ButtonUpdate();
            StartLoading1.IsRunning = false;
            StartLoading1.IsVisible = false;
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error!", "Fatal error\nTry again later!\nCheck transaction text bellow buttons for error code!", "OK");
        }
    }
    /// <summary>
    /// Reads the current transaction id from the attribute named by PortTransactionId1, using
    /// element [1], and sends it together with the device id.
    /// </summary>
    private async void StopTransaction1_Clicked(object sender, EventArgs e)
    {
        try
        {
            ButtonPressed = true;
            StopLoading1.IsRunning = true;
            StopLoading1.IsVisible = true;
            string accesstoken = await httpService.GetAccessToken(device.Id);
            var transactionIdData = await httpService.GetAttributes(accesstoken, ChargePointTerminalModel.PortTransactionId1);
            var DeviceId = device.Name.Substring("charge_points/".Length);
            var transactionId = transactionIdData[1];
            var Parameters = new
            {
                id = DeviceId,
                transactionId = transactionId
            };
            await CombinedButtonMethod(1, "RemoteStopTransaction", Parameters);
            ButtonPressed = false;
            ButtonUpdate();
            StopLoading1.IsRunning = false;
            StopLoading1.IsVisible = false;
        }
        catch (Exception ex)
        {
            ButtonPressed = false;
            StopLoading1.IsRunning = false;
            StopLoading1.IsVisible = false;
            await DisplayAlert("Error!", "Fatal error\nTry again later!\nCheck transaction text bellow buttons for error code!", "OK");
        }
    }
    private async void StartTransaction2_Clicked(object sender, EventArgs e)
    {
        try
        {
            ButtonPressed = true;
            StartLoading2.IsRunning = true;
            StartLoading2.IsVisible = true;
            var Parameters = new
            {
                idTag = "TAG123",
                connectorId = 2
            };
            await CombinedButtonMethod(2, "RemoteStartTransaction", Parameters);
            ButtonPressed = false;
            ButtonUpdate();
            StartLoading2.IsRunning = false;
            StartLoading2.IsVisible = false;
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error!", "Fatal error\nTry again later!\nCheck transaction text bellow buttons for error code!", "OK");
        }
    }
    private async void StopTransaction2_Clicked(object sender, EventArgs e)
    {
        try
        {
            ButtonPressed = true;
            StopLoading2.IsRunning = true;
            StopLoading2.IsVisible = true;
            string accesstoken = await httpService.GetAccessToken(device.Id);
            // Port 2 reads its transaction id from the literal attribute key
            // "connector2transactionId".
            var transactionIdData = await httpService.GetAttributes(accesstoken, "connector2transactionId");
            var DeviceId = device.Name.Substring("charge_points/".Length);
            var transactionId = transactionIdData[1];
            var Parameters = new
            {
                id = DeviceId,
                transactionId = transactionId
            };
            await CombinedButtonMethod(2, "RemoteStopTransaction", Parameters);
            ButtonPressed = false;
            ButtonUpdate();
            StopLoading2.IsRunning = false;
            StopLoading2.IsVisible = false;
        }
        catch (Exception ex)
        {
            ButtonPressed = false;
            StopLoading2.IsRunning = false;
            StopLoading2.IsVisible = false;
            await DisplayAlert("Error!", "Fatal error\nTry again later!\nCheck transaction text bellow buttons for error code!", "OK");
        }
    }
    /// <summary>
    /// The database path is checked first; if neither path applies, nothing is sent but the 60 s
    /// wait still runs. Example: a start on port 1 whose status turns "Charging" after 8 s. The
    /// watcher sets RPCConfirmation and cancels the source, the countdown's delay throws, and the
    /// outer catch shows "Transaction Success!".
    /// </summary>
    private async Task CombinedButtonMethod(int Port, string Method, object Parameters)
    {
        string id = device.Name.Substring("charge_points/".Length);
        ChargePointService chargepoint = new ChargePointService(device);
        bool DataBaseMethod = await chargepoint.CheckDataBaseMethod();
        bool MQTTMethod = chargepoint.CheckMQTTMethod();
        TransactionStatus.Text = "Loading...";
        var cancellationTokenSource = new CancellationTokenSource();

        // Start countdown task before message is sent
        var countdownTask = Task.Run(() => StartCountdownAsync(60, cancellationTokenSource.Token));

        // Send the message here

        var checkTask = CheckRPCConfirmationPeriodically(Port, Method, cancellationTokenSource);


        if (DataBaseMethod)
        {
            if (Method == "RemoteStartTransaction")
            {
                ((Button)FindByName($"StartTransaction{Port}")).IsEnabled = false;
            }
            else if (Method == "RemoteStopTransaction")
            {
                ((Button)FindByName($"StopTransaction{Port}")).IsEnabled = false;
            }

            // Search for terminal in system with correct portname of type /soap/:name then run with defined vaules for service id, name and parameters
            string accesstoken = await httpService.GetAccessToken(device.Id);
            // Sends the script call only for the first entry containing, for example,
            // "/rest/api/1.0/cs/CP7_port2/" when id is "CP7" and Port is 2. If no entry matches,
            // nothing is sent and the countdown runs out.
            foreach (string portname in await httpService.GetWidgetInformation(accesstoken, 0, 0))
            {
                if (portname.Contains($"/rest/api/1.0/cs/{id}_port{Port}/")) // Check if portname contains the expected hostname or IP address
                {
                    await httpService.ScriptCallAsync(accesstoken, Method, Parameters, Port);
                    break;
                }
            }
        }
        else if (MQTTMethod)
        {
            if (Method == "RemoteStartTransaction")
            {
                ((Button)FindByName($"StartTransaction{Port}")).IsEnabled = false;
            }
            else if (Method == "RemoteStopTransaction")
            {
                ((Button)FindByName($"StopTransaction{Port}")).IsEnabled = false;
            }
            if (Method == "RemoteStartTransaction")
            {
                // Doubled braces in the interpolated string produce literal braces, so port 1
                // sends {"connectorId": 1, "idTag": "string"}.
                await mqttService.Publish_Application_Message(serverConnectionModels.EvThing, $"cp/{id}/port/{Port}/RemoteStartTransaction", $"{{\"connectorId\": {Port}, \"idTag\": \"string\"}}");
            }
            else if (Method == "RemoteStopTransaction")
            {
                // id and transactionId are read by reflection from the returned object and
                // assigned to int variables, so both properties must hold values convertible to
                // int. estimatedCost is always sent as 0.
                dynamic obj = await httpService.GetLatestTransaction(device.Name, Port);
                int id2 = obj.GetType().GetProperty("id").GetValue(obj, null);
                int transactionId = obj.GetType().GetProperty("transactionId").GetValue(obj, null);
                int estimatedCost = 0;

                await mqttService.Publish_Application_Message(serverConnectionModels.EvThing, $"cp/{id}/port/{Port}/RemoteStopTransaction", $"{{\"id\": {id2}, \"transactionId\": {transactionId}, \"estimatedCost\": {estimatedCost}}}");
            }
        }

        try
        {
            // This completes normally only when the full 60 s pass without cancellation, so
            // reaching the next line means a timeout.
            await countdownTask;
            TransactionStatus.Text = $"Error!";
        }
        catch
        {
            // Reached when the watcher cancelled the countdown. Cancelling again here is harmless,
            // and the watcher's task is awaited so its flag can be read.
            cancellationTokenSource.Cancel();
            try
            {
                await checkTask;
                if (RPCConfirmation == true)
                {
                    TransactionStatus.Text = "Transaction Success!";
                }
                else
                {
                    TransactionStatus.Text = "Error!";
                }
            }
            catch
            {
                await Task.Delay(100);
                TransactionStatus.Text = "Transaction Success!";
            }
        }
        // Cleared so the next command's watcher loop does not end at once.
        RPCConfirmation = false;
    }
    /// <summary>
    /// The exception filter lets cancellation propagate, so the caller's await throws. A timeout
    /// sets RPCConfirmation, which also ends the watcher loop.
    /// </summary>
    private async Task StartCountdownAsync(int seconds, CancellationToken cancellationToken)
    {
        try
        {
            await Task.Delay((seconds * 1000), cancellationToken);
            RPCConfirmation = true;
        }
        catch (Exception) when (!cancellationToken.IsCancellationRequested)
        {

        }
    }
    /// <summary>
    /// Checks the shared static port status every 100 ms. A start counts as confirmed on
    /// "Charging". A stop counts as confirmed on "Available", "Finishing" or "Preparing". The loop
    /// has no token of its own; it ends only when RPCConfirmation becomes true, whether set here or
    /// by the countdown.
    /// </summary>
    private async Task CheckRPCConfirmationPeriodically(int Port, string Method, CancellationTokenSource cancellationTokenSource)
    {
        string status = "";
        while (RPCConfirmation != true)
        {
            if (Port == 1)
            {
                status = ChargePointTerminalModel.Port1Status;
            }
            else
            {
                status = ChargePointTerminalModel.Port2Status;
            }
            await Task.Delay(100);
            if ((Method == "RemoteStartTransaction") && ((status == "Charging")))
            {
                RPCConfirmation = true;
            }
            else if ((Method == "RemoteStopTransaction") && ((status == "Available"))) // Some servers return Available while others return Finishing when stopping a transaction, both work
            {
                RPCConfirmation = true;
            }
            else if ((Method == "RemoteStopTransaction") && ((status == "Finishing")))
            {
                RPCConfirmation = true;
            }
            else if ((Method == "RemoteStopTransaction") && (status == "Preparing")) // If rfid tag scan didn't work so no transaction is active
            {
                RPCConfirmation = true;
            }
            if (RPCConfirmation == true)
            {
                // Ends the countdown early so CombinedButtonMethod can report success.
                cancellationTokenSource.Cancel();
            }
        }
    }
    /// <summary>
    /// Publishes the opposite of the current value, "0" becomes "1" and "1" becomes "0"; any other
    /// value publishes nothing. The label is read straight after publishing, so it may still show
    /// the old value until the subscription delivers the new one and the timer refreshes it.
    /// </summary>
    private async void UseCloudButton_Clicked(object sender, EventArgs e)
    {
        UseCloudButton.IsEnabled = false;
        if (ChargePointTerminalModel.UseCloud == "0")
        {
            await mqttService.Publish_Application_Message(serverConnectionModels.EvThing, $"Belrolio/" + device.Name.Substring("charge_points/".Length) + "/set/usecloud", "1");
        }
        else if (ChargePointTerminalModel.UseCloud == "1")
        {
            await mqttService.Publish_Application_Message(serverConnectionModels.EvThing, $"Belrolio/" + device.Name.Substring("charge_points/".Length) + "/set/usecloud", "0");
        }
        UseCloudLabel.Text = ChargePointTerminalModel.UseCloud;
        UseCloudButton.IsEnabled = true;
    }

    private async void WSSteeringButton_Clicked(object sender, EventArgs e)
    {
        WSSteeringButton.IsEnabled = false;
        // Sends the entry's text, or "" when the text is null. The placeholder keeps showing the
        // model's value until the subscription updates it.
        await mqttService.Publish_Application_Message(serverConnectionModels.EvThing, $"Belrolio/" + device.Name.Substring("charge_points/".Length) + "/set/ocppUri", WSSteeringLabel.Text ?? "");
        WSSteeringLabel.Placeholder = ChargePointTerminalModel.WSSteering;
        WSSteeringButton.IsEnabled = true;
    }

    /// <summary>
    /// Pushes the payment page onto this page's navigation stack, which triggers OnDisappearing and
    /// stops the loops.
    /// </summary>
    private async void OnPayWithSwishButtonClicked(object sender, EventArgs e) {
        await Navigation.PushAsync(new InitiatePayment());
    }
}
