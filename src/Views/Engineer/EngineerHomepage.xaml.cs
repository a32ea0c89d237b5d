/*
 * Engineer landing page whose button handlers open other pages by pushing new instances onto the
 * navigation stack.
 */
namespace pribeNor.Views.Engineer;

public partial class EngineerHomepage : ContentPage
{
	public EngineerHomepage()
	{
		// Builds the controls declared in the paired XAML, so it must run before any of them are
		// used.
		InitializeComponent();
	}

    private async void WiFiClicked(object sender, EventArgs e)
    {
        await DisplayAlert("Not Implemented", "", "OKAY");
    }

    private async void BLEClicked(object sender, EventArgs e)
    {
        // Creates a fresh page on every tap.
        await Navigation.PushAsync(new BLE.DeviceSearchPage());

    }

    private async void MQTT_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new ServerConnections.MQTTHomepage());
    }

    private async void Configuration_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new ChargerConfiguration.ChargerConfigurationHomePage());
    }

    private async void AllChargePoints_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new AllChargePoints.AllChargingPointsPage());
    }
}
