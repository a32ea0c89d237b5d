using pribeNor.Models;
using pribeNor.Services.HTTP;
using pribeNor.Services.MQTT;
using Microsoft.Maui.Controls.PlatformConfiguration;
using System;
using Plugin.BLE.Abstractions.EventArgs;

namespace pribeNor.Views.Engineer.AllChargePoints;

public partial class AllChargePointsTerminal : ContentPage
{
    /// <summary>
    /// Both timers start before the command is sent, so the 30 seconds include the send itself.
    /// </summary>
    private async Task MethodCalled(int Port, string Method, dynamic Parameters = null)
    {
        // Create a CancellationTokenSource to cancel the countdown timer when the RPC confirmation is received.
        var cancellationTokenSource = new CancellationTokenSource();

        // Start a 30-second countdown timer in the background.
        var countdownTask = StartCountdownAsync(30, cancellationTokenSource.Token);

        // Start a separate task to check RPC confirmation in real-time.
        var rpcConfirmationTask = CheckRPCConfirmationPeriodically(Port, Method, cancellationTokenSource);

        try
        {
            TransactionStatus.Text = $"Transaction:Sent ({Method}(Port {Port}))";

            string rpcCompleted = await httpService.SendRpcCommandAsync(device.Id, Method, Parameters);
            // A null reply drops the result part: RemoteStopTransaction on port 2 with reply
            // "Accepted" gives "Transaction: Accepted(RemoteStopTransaction(Port 2))", with null
            // "Transaction: (RemoteStopTransaction(Port 2))".
            Status = rpcCompleted == null ? $"Transaction: ({Method}(Port {Port}))" : $"Transaction: {rpcCompleted}({Method}(Port {Port}))";

            //Wait for either the countdown or the RPC confirmation task to complete
            var completedTask = await Task.WhenAny(countdownTask, rpcConfirmationTask);

            RPCConfirmation = false;
            // Checked first, so if both tasks have finished the timeout alert wins.
            if (countdownTask.IsCompletedSuccessfully)
            {
                // If 30 seconds elapsed, and RPC confirmation still hasn't been received, display an alert.
                await DisplayAlert("Timedout!", "Call timed out (30sec)\nCheck transaction text bellow buttons for error code!", "OK");
            }
            else if (rpcConfirmationTask.IsCompletedSuccessfully)
            {
                // Handle RPC confirmation task completion
                if (Method == "RemoteStartTransaction")
                    await DisplayAlert("Charging!", $"Charge started!\nUser:{UserModel.Username}\nDevice:{device.Name.Replace("charge_points/", "")}", "OK");
                else if (Method == "RemoteStopTransaction")
                {
                    // Stop calls must pass Parameters with transactionId; a null Parameters throws
                    // here and lands in the fatal-error alert.
                    var transactionId = Convert.ToInt32(Parameters.transactionId);

                    var transactionInfo = await httpService.GetTransactionInfo(transactionId);

                    await DisplayAlert("Finished!", string.Format("Charge stopped!\nUser:{0}\nDevice:{1}\nCharge Time:{2}\nPrice Per kWh:{3}\nkWh Charged:{4}\nTotal Cost:{5}",
                    UserModel.Username, transactionInfo.deviceName.Replace("charge_points/", ""), transactionInfo.chargingDuration, transactionInfo.pricePerKwh, transactionInfo.whCharged, transactionInfo.totalCost), "OK");
                }
            }
        }
        catch
        {
            // Status is not updated when the send throws, so the footer then shows its earlier
            // value.
            TransactionStatus.Text = Status;
            await DisplayAlert("Error!", "Fatal error\nTry again later!\nCheck transaction text bellow buttons for error code!", "OK");
        }

    }
}
