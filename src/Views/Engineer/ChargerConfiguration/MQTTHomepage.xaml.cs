/*
 * Shows whether two MQTT servers are reachable. UpdateLabels runs MQTTService.TestMQTT, reads the
 * connection flags left in the static ErrorModels strings and sets one label per server. The test
 * button stays disabled from construction until a label update finishes. TestMQTT_Clicked reruns
 * the test, refreshes the labels and reports the flags in an alert.
 */
using Microsoft.Maui.Controls;
using pribeNor.Services.MQTT;
using pribeNor.Models;


namespace pribeNor.Views.Engineer.ServerConnections;

public partial class MQTTHomepage : ContentPage
{
	private MQTTService MQTTService = new MQTTService();

	public MQTTHomepage()
	{
		try
        {
            InitializeComponent();
            MQTTButton.IsEnabled = false;
            // Not awaited, so the page opens while the first test runs, and the button is enabled
            // when that test completes.
            UpdateLabels();
        }
		catch { }

	}

	private async void TestMQTT_Clicked(object sender, EventArgs e)
    {
        try
        {
            MQTTButton.IsEnabled = false;
            await MQTTService.TestMQTT();
            // UpdateLabels runs TestMQTT again, so the labels and the alert show the flags from
            // that second run.
            await UpdateLabels();
            await DisplayAlert("Connection Results!", "telteNorU:" + ErrorModels.telteNorUConnection + "\nEvthing:" + ErrorModels.EvThingConnection, "Okay");
        }
        catch (Exception ex)
        {
            // Re-enabled here because UpdateLabels, which normally enables it, may not have run.
            MQTTButton.IsEnabled = true;
            await DisplayAlert("Connection Results!", "Test failed: " + ex.Message, "Okay");
        }

    }

    private async Task UpdateLabels()
    {

        try
        {
            await MQTTService.TestMQTT();

            // Only the exact string "true" counts as connected. Any other value, including null,
            // shows Failed.
            if (ErrorModels.telteNorUConnection == "true")
            {
                telteNorULabel.Text = "telteNor Server : Connected";
            }
            else { telteNorULabel.Text = "telteNor Server : Failed";  }

            if (ErrorModels.EvThingConnection == "true")
            {
                EvThingLabel.Text = "EvThing Server : Connected";
            }
            else { EvThingLabel.Text = "EvThing Server : Failed"; }

            MQTTButton.IsEnabled = true;
        }
        catch
        {
            // If the test throws, both servers are shown as failed and the button is still
            // enabled.
            telteNorULabel.Text = "telteNor Server : Failed";
            EvThingLabel.Text = "EvThing Server : Failed";
            MQTTButton.IsEnabled = true;
        }
    }
}
