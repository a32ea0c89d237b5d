/*
 * Builds a charge point terminal page for one device, whose path becomes the page Title, finds
 * that device among the tenant's devices and keeps the charge readings of its two ports current.
 * The constructor starts ConfigureSerial and LoadPortStatus without awaiting them, so both carry
 * on from their first await after construction finishes. LoadPortStatus then polls every ten
 * seconds until StopLoops is set.
 */
using System.ComponentModel;
using System.Net.WebSockets;
using System.Text.Json;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using pribeNor.Models;
using pribeNor.Services.HTTP;
using Microsoft.Maui.Devices.Sensors;
using MQTTnet.Client;
using Plugin.BLE.Abstractions.Contracts;
using Task = System.Threading.Tasks.Task;

namespace pribeNor.Views.Engineer.AllChargePoints;

public partial class AllChargePointsTerminal : ContentPage
{
    public AllChargePointsTerminal(String devicePath)
    {
        InitializeComponent();
        // Set before ConfigureSerial runs, because that method matches device names against Title.
        Title = devicePath;
        
        ConfigureSerial();

        LoadPortStatus();
        LoadFooter();
    }

    public async Task<bool> onDisplayAlertCancel(String title, String message)
    {
        bool answer = await DisplayAlert(title, message, "Confirm");
        return answer;
    }

    public void LabelStatusOverlay(String name)
    {
        Label label = new Label();
        label.PropertyChanged += UpdateSubscription;
        ConnectingLbl.Text = "Connected to " + name;
        label.Text = "Connected to " + name;
    }

    public void UpdateSubscription(Object sender, PropertyChangedEventArgs e)
    {
    }

    // Find the device of this terminal (its path is the Title) among the tenant's devices
    private async void ConfigureSerial()
    {
        try
        {
            foreach (DeviceInfo info in await httpService.GetAllDevices("DeviceNames"))
            {
                // Names come sorted ordinally; the first exact, case-sensitive match is kept and
                // the search stops. With no match the device and its label stay as they were.
                if (info.Name == Title)
                {
                    device = info;
                    DeviceName.Text = info.Name;
                    break;
                }
            }
        }
        catch (Exception)
        {
            await DisplayAlert("Error!", "Could not load the device!\nTry again later!", "OK");
        }
    }

    // Show the saved transaction status in the footer
    private void LoadFooter()
    {
        TransactionStatus.Text = Status;
    }

    private async void LoadPortStatus()
    {
        while (!StopLoops)
        {
            try
            {
                // Port 1
                if (ChargePointTerminalModel.Port1Status == "Charging")
                {
                    dynamic last1Transaction = await httpService.GetLatestTransaction(device.Name, 1);
                    // When no transaction exists GetLatestTransaction gives null, so reading
                    // transactionId throws and the catch below skips the rest of this round, port
                    // 2 included.
                    dynamic transaction1Info = await httpService.GetTransactionInfo(Convert.ToInt32(last1Transaction.transactionId));
                    Port1KwH = transaction1Info.whCharged;
                    Port1KwHLabel.Text = "Current Charge: " + Port1KwH + "kW";
                }

                // Port 2
                if (ChargePointTerminalModel.Port2Status == "Charging")
                {
                    dynamic last2Transaction = await httpService.GetLatestTransaction(device.Name, 2);
                    dynamic transaction2Info = await httpService.GetTransactionInfo(Convert.ToInt32(last2Transaction.transactionId));
                    Port2KwH = transaction2Info.whCharged;
                    Port2KwHLabel.Text = "Current Charge: " + Port2KwH + "kW";
                }
            }
            catch (Exception e)
            {
            }

            await Task.Delay(10000);
        }
    }
}
