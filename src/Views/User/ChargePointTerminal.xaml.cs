/*
 * Drives a page that shows the statuses of one charge point's two ports and lets the user start or
 * stop charging on each. On appearing it starts the MQTT status feed and polls
 * ChargePointTerminalModel's connection flags; if MQTT reports no connection, it falls back to
 * polling attributes over HTTP every second. Once the feed is settled, a 500 ms timer copies the
 * model's statuses into labels and enables each port's Start or Stop button from them. A button
 * sends an RPC command, then races a 30 second countdown against polling the port status for the
 * expected state. The countdown and the poll share the static RPCConfirmation flag and one
 * cancellation source.
 */
using pribeNor.Models;
using pribeNor.Services.HTTP;
using pribeNor.Services.MQTT;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;

namespace pribeNor.Views.User;

public partial class ChargePointTerminal : ContentPage
{
    private HTTPService httpService = new HTTPService();
    private MQTTService mqttService = new MQTTService();
    /// <summary>
    /// Set once by the constructor. Its Name feeds the MQTT subscription and the transaction
    /// lookups, and its Id is used for the access token and the RPC calls.
    /// </summary>
    private DeviceInfo device;

    /// <summary>
    /// Snapshots of the model's statuses taken by StatusCheck. ButtonUpdate decides button states
    /// from these rather than from the model directly.
    /// </summary>
    private string port1status = "";
    private string port2status = "";
    private const string status = "";
    /// <summary>
    /// Backed by the platform Preferences store under the key "Status", so the last transaction
    /// text outlives this page instance. Being static, it is shared by every instance.
    /// </summary>
    public static string Status
    {
        get => Preferences.Get("Status", "");
        set => Preferences.Set("Status", value);
    }
    /// <summary>
    /// Static flag shared by the countdown and the confirmation poll: either one sets it to true to
    /// end the wait, and CombinedButtonMethod clears it afterwards.
    /// </summary>
    private static bool RPCConfirmation;
    /// <summary>
    /// While true, ButtonUpdate disables all four transaction buttons, so the 500 ms timer cannot
    /// re-enable them while a command is running.
    /// </summary>
    private bool ButtonPressed = false;
    private string accesstoken = "";
    /// <summary>
    /// Cancels the HTTP poll and the button timer. OnAppearing replaces it because a cancelled
    /// source cannot be reused.
    /// </summary>
    CancellationTokenSource ButtonUpdateTimerCancellationToken = new();
    private bool StatusLoading = true;

    public ChargePointTerminal(DeviceInfo Device)
    {
        InitializeComponent();
        device = Device;
    }

    protected override bool OnBackButtonPressed()
    {
        try
        {
            // 페이지가 사라질 때 MQTT 서비스 종료 및 View Reset
            mqttService.GetPortStatusOnChargerStop();

            // ButtonUpdateTimer 취소
            ButtonUpdateTimerCancellationToken.Cancel();

            // Returning false lets the default back navigation go ahead. The catch below returns
            // true to keep the page open after the alert.
            return false;
        }
        catch (Exception ex)
        {
            DisplayAlert("Error!", "Fatal error\nCould not cancel async services!\nTo save resources on you phone please close the APP entirely in background processes(swipe up or press square on Android)!", "OK");
            return true;
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        LoadingOverlay.IsVisible = true;
        ButtonUpdateTimerCancellationToken = new();

        // View Reset
        ChargePointTerminalModel.MQTTConnection = "";
        // Cleared so the wait loop in CheckForStatusMethod blocks until the MQTT service reports
        // fresh values, instead of acting on values left from an earlier visit. The feed below is
        // keyed by the name with its first 14 characters dropped, the length of "charge_points/",
        // so "charge_points/CP01" gives "CP01"; the prefix itself is not checked.
        ChargePointTerminalModel.Port2exists = "";

        // 페이지가 나타날 때 MQTT 서비스 시작
        mqttService.GetPortStatusOnChargerAsync(device.Name.Substring("charge_points/".Length));

        DeviceName.Text = device.Name;
        ChargePointTerminalModel.Port1Status = "Loading..";
        ChargePointTerminalModel.Port2Status = "Loading..";

        // 백그라운드 작업 취소 시 ButtonUpdateTimerCancellationToken 전달
        CheckForStatusMethod(ButtonUpdateTimerCancellationToken.Token);
        // CheckForStatusMethod above is not awaited and normally returns at its first delay.
        // StatusCheck therefore runs at once and shows the "Loading.." values, and the overlay is
        // hidden before any real status has arrived.
        StatusCheck();
        LoadingOverlay.IsVisible = false;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Same shutdown as OnBackButtonPressed. After a back press both run, and cancelling an
        // already cancelled source has no further effect.
        try
        {
            // 페이지가 사라질 때 MQTT 서비스 종료 및 View Reset
            mqttService.GetPortStatusOnChargerStop();

            // ButtonUpdateTimer 취소
            ButtonUpdateTimerCancellationToken.Cancel();
        }
        catch (Exception ex)
        {
            DisplayAlert("Error!", "Fatal error\nCould not cancel async services!\nTo save resources on you phone please close the APP entirely in background processes(swipe up or press square on Android)!", "OK");
        }
    }

    /// <summary>
    /// Shows both spinners and keeps all four buttons disabled until the MQTT service has settled
    /// the connection flags, checking every 500 ms.
    /// </summary>
    private async Task CheckForStatusMethod(CancellationToken cancellationToken)
    {
        StartLoading1.IsRunning = true;
        StartLoading1.IsVisible = true;

        StartLoading2.IsRunning = true;
        StartLoading2.IsVisible = true;

        // 공통 버튼 설정
        StartTransaction1.IsEnabled = false;
        StopTransaction1.IsEnabled = false;

        // Port2 전용 버튼 설정
        StartTransaction2.IsEnabled = false;
        StopTransaction2.IsEnabled = false;

        // Exits on one of three flag combinations: MQTT down starts the HTTP fallback, MQTT up
        // with a second port keeps both grids, and MQTT up without one hides the Port 2 grid. Any
        // other value, including the empty reset value, keeps waiting. If the token is cancelled
        // during the wait, Task.Delay throws and the method ends without hiding the spinners or
        // starting the timer.
        while (true)
        {
            if(ChargePointTerminalModel.MQTTConnection == "false") {
                HTTPStatus(ButtonUpdateTimerCancellationToken.Token);
                break;
            }
            if(ChargePointTerminalModel.MQTTConnection == "true" && ChargePointTerminalModel.Port2exists == "true") {
                break;
            }
            if(ChargePointTerminalModel.MQTTConnection == "true" && ChargePointTerminalModel.Port2exists == "false") {
                Port2Grid.IsVisible = false;
                break;
            }
            await Task.Delay(500, cancellationToken);
        }
        // The timer and the HTTP poll read the field's current token, not the parameter. Both come
        // from the same source when this is called from OnAppearing.
        StartLoading1.IsRunning = false;
        StartLoading1.IsVisible = false;

        StartLoading2.IsRunning = false;
        StartLoading2.IsVisible = false;
        // Set button enabled based on the statuses
        ButtonUpdateTimer(ButtonUpdateTimerCancellationToken.Token);
    }

    /// <summary>
    /// Fallback used when MQTT reports no connection. It fetches an access token once, then every
    /// second writes each connector's status into the model, where the button timer reads it as
    /// usual.
    /// </summary>
    private async void HTTPStatus(CancellationToken cancellationToken)
    {
        try{
            string accesstoken = await httpService.GetAccessToken(device.Id);

            while (true) {
                try {
                    // Element 1 of the returned list is taken as the status value. A list that is
                    // too short throws, and the catch below skips that round.
                    ChargePointTerminalModel.Port1Status = (await httpService.GetAttributes(accesstoken, "Connector1Status"))[1];
                    var port2Status = await httpService.GetAttributes(accesstoken, "Connector2Status");
                    // An empty Connector2Status result is treated as no second port, so its grid
                    // is hidden and the model keeps its previous Port2Status.
                    if (port2Status.Count == 0){
                        Port2Grid.IsVisible = false;
                    }
                    else{
                        ChargePointTerminalModel.Port2Status = port2Status[1];
                    }
                } catch {
                    // Try again on the next round
                }
                // Cancellation makes this delay throw, which leaves the loop through the outer
                // catch. A failed token request also ends the method there, before any polling.
                await Task.Delay(1000, cancellationToken);
            }
        } catch {

        }
    }

    // UI 갱신 (버튼 활성화/비활성화)
    private async void ButtonUpdate()
    {
            // Mapping per port: "Charging" enables only Stop, "Preparing" enables only Start, and
            // anything else, for example "Available" or "Loading..", disables both.
            if(ButtonPressed) {
                StartTransaction1.IsEnabled = false;
                StopTransaction1.IsEnabled = false;
                StartTransaction2.IsEnabled = false;
                StopTransaction2.IsEnabled = false;
            } else  {
                // Refreshes the snapshot and labels first, so the decisions below use the model's
                // current values.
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
                }
                else { // UnAvailable
                    StartTransaction1.IsEnabled = false;
                    StopTransaction1.IsEnabled = false;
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
                }
                else
                {
                    StartTransaction2.IsEnabled = false;
                    StopTransaction2.IsEnabled = false;
                }
            }
    }
    private async Task StatusCheck() {
        // 포트 상태 값 (예: Charging, Available 등)으로 조건 검사
        try {
            // The fallback to "UnAvailable" applies only if reading the model throws. A null or
            // empty value is copied as it is.
            port1status = ChargePointTerminalModel.Port1Status;
        }
        catch {
            port1status = "UnAvailable";
        }
        try {
        port2status = ChargePointTerminalModel.Port2Status;
        }
        catch {
            port2status = "UnAvailable";
        }

        // Set labels to show statuses
        Port1.Text = "Port 1, Status: " + port1status;
        Port2.Text = "Port 2, Status: " + port2status;
    }

    // 비동기 버튼 상태 갱신
    private async Task ButtonUpdateTimer(CancellationToken cancellationToken)
    {
        try
        {
            // Runs until the token is cancelled. ButtonUpdate is not awaited, so each tick only
            // starts it.
            while (true)
            {
                ButtonUpdate();
                await Task.Delay(500, cancellationToken);
            }
        }
        catch (TaskCanceledException)
        {
            // 취소 시 예외 처리
        }
    }

    // Port 1 Start/Stop 버튼
    private async void StartTransaction1_Clicked(object sender, EventArgs e)
    {
        try{
            // Set before the command so the timer keeps the buttons disabled until
            // CombinedButtonMethod returns. Afterwards it is cleared and ButtonUpdate runs at once
            // instead of waiting for the next tick.
            ButtonPressed = true;
            StartLoading1.IsRunning = true;
            StartLoading1.IsVisible = true;

            // The tag and connector id go out as an anonymous object, and connector_id matches the
            // port number.
            var Params = new {
                tag = "TAG123",
                connector_id = 1
            };

            await CombinedButtonMethod(1, "RemoteStartTransaction", Params);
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
    private async void StopTransaction1_Clicked(object sender, EventArgs e)
    {
        try{
            ButtonPressed = true;
            StartLoading1.IsRunning = true;
            StartLoading1.IsVisible = true;
            // The inner try makes sure ButtonPressed is cleared and the spinner hidden even when
            // the transaction lookup or the command fails.
            try
            {
                // The latest transaction of connector 1 is sent as the stop parameters.
                // CombinedButtonMethod later reads its transactionId through dynamic binding.
                var latestTransaction = await httpService.GetLatestTransaction(device.Name, 1);
                await CombinedButtonMethod(1, "RemoteStopTransaction", latestTransaction);
            }
            catch (Exception)
            {
                await DisplayAlert("Error!", "Fatal error\nTry again later!\nCheck transaction text bellow buttons for error code!", "OK");
            }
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

    // Port 2 Start/Stop 버튼
    private async void StartTransaction2_Clicked(object sender, EventArgs e)
    {
        try{
            ButtonPressed = true;
            StartLoading2.IsRunning = true;
            StartLoading2.IsVisible = true;
            var Params = new {
                tag = "TAG123",
                connector_id = 2
            };

            await CombinedButtonMethod(2, "RemoteStartTransaction", Params);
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
        try{
            ButtonPressed = true;
            StartLoading2.IsRunning = true;
            StartLoading2.IsVisible = true;
            try
            {
                // Same flow as port 1 with connector 2. The returned object must expose
                // transactionId for the summary alert after a confirmed stop.
                var latestTransaction = await httpService.GetLatestTransaction(device.Name, 2);
                await CombinedButtonMethod(2, "RemoteStopTransaction", latestTransaction);
            }
            catch (Exception)
            {
                await DisplayAlert("Error!", "Fatal error\nTry again later!\nCheck transaction text bellow buttons for error code!", "OK");
            }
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
    // 비동기 명령어 호출 및 사용자 알림
    private async Task CombinedButtonMethod(int Port, string Method, dynamic Parameters)
    {
        // One source serves both waiters: the poller cancels it on confirmation, and this method
        // cancels it once either finishes. Both start before the RPC is sent, so the 30 seconds
        // include the time the send takes.
        var cancellationTokenSource = new CancellationTokenSource();
        var countdownTask = StartCountdownAsync(30, cancellationTokenSource.Token);
        var rpcConfirmationTask = CheckRPCConfirmationPeriodically(Port, Method, cancellationTokenSource);
        try
        {
            string Result = await httpService.SendRpcCommandAsync(device.Id, Method, Parameters);
            // Stored in the shared Status preference, for example "Transaction:
            // <Result>(RemoteStartTransaction(Port 1))".
            Status = $"Transaction: {Result}({Method}(Port {Port}))";
            // Task.Any으로 첫 번째 완료된 Task의 결과를 확인
            await Task.WhenAny(countdownTask, rpcConfirmationTask);
            cancellationTokenSource.Cancel();

            // Cleared so the next command waits again. The flag is static, so a leftover true
            // would make the next poll complete at once without checking any status.
            RPCConfirmation = false;

            // Only the full 30 s delay completes the countdown successfully. When the poller
            // confirms first, cancellation ends the countdown as Canceled, so the next branch is
            // taken.
            if (countdownTask.IsCompletedSuccessfully)
            {
                await DisplayAlert("Timedout!", "Call timed out (30sec)\nCheck transaction text bellow buttons for error code!", "OK");
            }
            else if (rpcConfirmationTask.IsCompletedSuccessfully)
            {
                if (Method == "RemoteStartTransaction")
                {
                    await DisplayAlert("Charging!", "Laddning Startad!\nAnvändare:" + UserModel.Username + "\nLaddpunkt:" + device.Name.Replace("charge_points/", ""), "OK");
                }
                else if (Method == "RemoteStopTransaction")
                {
                    // Here Parameters is the latest-transaction object, so transactionId is
                    // resolved at run time and converted to int for the lookup.
                    var transaction = await httpService.GetTransactionInfo(Convert.ToInt32(Parameters.transactionId));
                    await DisplayAlert("Finished!", $"Laddning Avslutad!\nAnvändare:{UserModel.Username}\nLaddpunkt:{transaction.deviceName.Replace("charge_points/", "")}\nTid :{transaction.chargingDuration}\nPris per kWh:{transaction.pricePerKwh}\nkWh:{transaction.whCharged}\nKostnad:{transaction.totalCost}", "OK");
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error!", "Fatal error\nTry again later!\nCheck transaction text bellow buttons for error code!", "OK");
        }
    }

    private async Task StartCountdownAsync(int seconds, CancellationToken cancellationToken)
    {
        // The filter swallows only exceptions raised without a cancellation request. A
        // cancellation rethrows, so the task ends Canceled rather than completing.
        try
        {
            // CancellationToken을 통해 Task.Delay를 취소할 수 있도록 설정
            await Task.Delay(seconds * 1000, cancellationToken);
            // Setting the flag at timeout also ends the poller's loop at its next check.
            RPCConfirmation = true;
        }
        catch when (!cancellationToken.IsCancellationRequested)
        {
        }
    }

    /// <summary>
    /// Every 100 ms it reads the port's status from the model before the delay and checks it after.
    /// "Charging" confirms a start, and "Available", "Finishing" or "Preparing" confirm a stop.
    /// Confirmation sets the shared flag and cancels the source, which stops the countdown. A
    /// cancel from elsewhere makes the delay throw, so this task ends as Canceled.
    /// </summary>
    private async Task CheckRPCConfirmationPeriodically(int Port, string Method, CancellationTokenSource cancellationTokenSource)
    {
        string status = "";
        while (!RPCConfirmation)
        {
            if(Port == 1) {
                status = ChargePointTerminalModel.Port1Status;
            }
            else {
                status = ChargePointTerminalModel.Port2Status;
            }
            await Task.Delay(100, cancellationTokenSource.Token);
            if (Method == "RemoteStartTransaction" && status == "Charging"){
                RPCConfirmation = true;
            } else if (Method == "RemoteStopTransaction" && status == "Available"){
                RPCConfirmation = true;
            } else if (Method == "RemoteStopTransaction" && status == "Finishing"){
                RPCConfirmation = true;
            } else if (Method == "RemoteStopTransaction" && status == "Preparing"){
                RPCConfirmation = true;
            }
            if (RPCConfirmation)
            {
                cancellationTokenSource.Cancel(); // countdown 취소
            }
        }
    }
}
