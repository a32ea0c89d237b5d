/*
 * Shows the status of both charge point ports and stops the latest transaction on either port.
 * Port statuses are read from ChargePointTerminalModel into fields and then written to the Port1
 * and Port2 labels. Each stop method sets ButtonPressed and shows its port's spinner. It then
 * fetches the device's latest transaction for that port through httpService and passes it to
 * CombinedButtonMethod as a RemoteStopTransaction. Finally it clears ButtonPressed, calls
 * ButtonUpdate and hides the spinner.
 */
using Microsoft.Maui.Controls;
using System;
using System.Threading.Tasks;
using pribeNor.Models;

namespace pribeNor.Views.Engineer.AllChargePoints;

public partial class AllChargePointsTerminal
{
    /// <summary>
    /// Contains no await, so it completes synchronously. Each port is read in its own try, so a
    /// failure on one port still lets the other port's status be read.
    /// </summary>
    internal async Task UpdatePortsStatus()
    {
        try
        {
            this.port1status = ChargePointTerminalModel.Port1Status;
        }
        catch
        {
            // Any exception from the model read falls back to this fixed text, so the label always
            // gets a value.
            this.port1status = "UnAvailable";
        }
        try
        {
            this.port2status = ChargePointTerminalModel.Port2Status;
        }
        catch
        {
            this.port2status = "UnAvailable";
        }
        this.Port1.Text = "Port 1, Status: " + this.port1status;
        this.Port2.Text = "Port 2, Status: " + this.port2status;
    }

    private async void StopTransactionPort1()
    {
        try
        {
            this.ButtonPressed = true;
            this.StartLoading1.IsRunning = true;
            this.StartLoading1.IsVisible = true;
            // The inner catch lets the reset steps below run after a failed lookup or stop, so the
            // spinner is hidden and ButtonPressed is cleared.
            try
            {
                // Port number 1 selects which port's latest transaction is fetched for this device
                // name.
                var transaction = await this.httpService.GetLatestTransaction(this.device.Name, 1);
                await this.CombinedButtonMethod(1, "RemoteStopTransaction", transaction);
            }
            catch (Exception)
            {
                await this.DisplayAlert("Error!", "Fatal error\nTry again later!\nCheck transaction text bellow buttons for error code!", "OK");
            }
            this.ButtonPressed = false;
            this.ButtonUpdate();
            this.StartLoading1.IsRunning = false;
            this.StartLoading1.IsVisible = false;
        }
        catch (Exception)
        {
            // The method is async void, so this outer catch handles any exception from the setup
            // or reset steps instead of letting it escape.
            await this.DisplayAlert("Error!", "Fatal error\nTry again later!\nCheck transaction text bellow buttons for error code!", "OK");
        }
    }

    /// <summary>
    /// Follows the same sequence as StopTransactionPort1, but uses port number 2 and the
    /// StartLoading2 spinner.
    /// </summary>
    private async void StopTransactionPort2()
    {
        try
        {
            this.ButtonPressed = true;
            this.StartLoading2.IsRunning = true;
            this.StartLoading2.IsVisible = true;
            try
            {
                var transaction = await this.httpService.GetLatestTransaction(this.device.Name, 2);
                await this.CombinedButtonMethod(2, "RemoteStopTransaction", transaction);
            }
            catch (Exception)
            {
                await this.DisplayAlert("Error!", "Fatal error\nTry again later!\nCheck transaction text bellow buttons for error code!", "OK");
            }
            this.ButtonPressed = false;
            this.ButtonUpdate();
            this.StartLoading2.IsRunning = false;
            this.StartLoading2.IsVisible = false;
        }
        catch (Exception)
        {
            await this.DisplayAlert("Error!", "Fatal error\nTry again later!\nCheck transaction text bellow buttons for error code!", "OK");
        }
    }
}
