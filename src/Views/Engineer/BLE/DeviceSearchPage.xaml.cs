/*
 * Runs a Bluetooth LE search through DeviceSearch each time the page appears. Once the search has
 * finished it shows the ErrorModels.BLESearch text and adds one label per device name found. A
 * null result leaves the list empty, and an exception is shown in an alert.
 */
using pribeNor.Models;
using pribeNor.Services.Bluetooth;

namespace pribeNor.Views.Engineer.BLE;

public partial class DeviceSearchPage : ContentPage
{
    public DeviceSearchPage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        SearchDevices();
    }

    // Search for BLE devices and list the ones found
    private async void SearchDevices()
    {
        try
        {
            DeviceStackLayout.Children.Clear();
            var devices = await new DeviceSearch().BLEDeviceSearch();
            BLESearchLabel.Text = ErrorModels.BLESearch;

            if (devices != null)
            {
                foreach (var device in devices)
                {
                    DeviceStackLayout.Children.Add(new Label { Text = device.Name });
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", $"Device search failed: {ex.Message}", "OK");
        }
    }
}
