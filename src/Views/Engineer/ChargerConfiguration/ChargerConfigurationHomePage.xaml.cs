/*
 * Lets an engineer register a charger's alias and the phone's current position. Submit_Clicked
 * looks up the entered MAC among the devices returned by HTTPService and fetches that device's
 * access token. It then calls GetLocationAsync to fill the shared Location field and posts alias,
 * latitude and longitude as client-side attributes. The Submit button stays disabled while this
 * runs and is re-enabled on each exit path, with an alert for each outcome.
 */
using Microsoft.Maui.Devices.Sensors;
using pribeNor.Services.HTTP;

namespace pribeNor.Views.Engineer.ChargerConfiguration;

public partial class ChargerConfigurationHomePage : ContentPage
{
    /// <summary>
    /// Set by GetLocationAsync and read by Submit_Clicked only after that method returned true, so
    /// it is non-null where used.
    /// </summary>
    Location Location;
    string Alias;

    private HTTPService httpService = new HTTPService();

    public ChargerConfigurationHomePage()
    {
        InitializeComponent();
    }
    /// <summary>
    /// Returns true only when a position was obtained. Each failure shows its own alert and returns
    /// false, so callers need not show another message.
    /// </summary>
    private async Task<bool> GetLocationAsync()
    {
        try
        {
            // Best accuracy can take longer to obtain, and the 30-second timeout bounds how long
            // the user waits.
            var request = new GeolocationRequest
            {
                DesiredAccuracy = GeolocationAccuracy.Best,
                Timeout = TimeSpan.FromSeconds(30)
            };
            
            var location = await Geolocation.GetLocationAsync(request);
            // Assigned before the null check, so a failed lookup leaves Location null.
            Location = location;

            if (location != null)
                return true;
            else
            {
                await DisplayAlert("Error", "Unable to get location", "OK");
                return false;
            }
            
            
        }
        catch (FeatureNotSupportedException fnsEx)
        {
            await DisplayAlert("Error", "Location services are not supported on this device.", "OK");
            return false;
        }
        catch (FeatureNotEnabledException fneEx)
        {
            await DisplayAlert("Error", "Please enable location services.", "OK");
            return false;
        }
        catch (PermissionException pEx)
        {
            await DisplayAlert("Error", "Location permission is required to get the current position.", "OK");
            return false;
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", $"Unable to get location: {ex.Message}", "OK");
            return false;
        }
    }


    private async void Submit_Clicked(object sender, EventArgs e)
    {
        try
        {
            SubmitButton.IsEnabled = false;

            var infolist = await httpService.GetAllDevices("DeviceIDs");
            bool devicefound = false;
            string AccessToken = "";

            foreach (Services.HTTP.DeviceInfo info in infolist)
            {
                // Device names carry a charge_points/ prefix, and stripping it lets the typed MAC
                // match: a name charge_points/X matches the input X. The comparison is exact and
                // case-sensitive, and the first match wins.
                if (info.Name.Replace("charge_points/", "") == NameMAC.Text)
                {
                    devicefound = true;
                    AccessToken = await httpService.GetAccessToken(info.Id);
                    break;
                }
            }
            
            if (devicefound == true)
            {
                // Location is fetched only once a device matched. The button is re-enabled here
                // because the early return skips the later re-enable.
                if (!await GetLocationAsync())
                {
                    SubmitButton.IsEnabled = true;
                    return;
                }
                Alias = NameAlias.Text;

                var clientAttributes = new { alias = Alias, latitude = Location.Latitude, longitude = Location.Longitude };
                // Static call using the matched device's token. The anonymous object carries the
                // alias and coordinates to post.
                var attributesPosted = await HTTPService.PostClientSideAttributesAsync(AccessToken, clientAttributes);

                if (attributesPosted.Equals(true))
                {
                    await DisplayAlert("Result SUCCESS", $"Attributes POSTED!\nAlias: {Alias}, Latitude: {Location.Latitude}, Longitude: {Location.Longitude}", "OK");
                }
                else
                {
                    await DisplayAlert("Result FAILTURE", $"Could not POST attributes!\nAlias: {Alias}, Latitude: {Location.Latitude}, Longitude: {Location.Longitude}", "OK");
                }
                SubmitButton.IsEnabled = true;

            }
            else
            {
                await DisplayAlert("MAC not found", "MAC Adress: (" + NameMAC.Text + ") not found\nMake sure to write MAC whitout (charge_points/) or (CP).", "OK");
                SubmitButton.IsEnabled = true;
            }

        }
        catch (Exception ex)
        {
            // Any exception from the device lookup, token request or post ends here. The button is
            // re-enabled so the user can retry.
            await DisplayAlert("Result FAILTURE", $"Fatal ERROR", "OK");
            SubmitButton.IsEnabled = true;
        }
    }
}
