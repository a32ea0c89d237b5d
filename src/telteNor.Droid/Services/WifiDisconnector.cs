/*
 * Disconnects only when the named SSID is both a saved network and the one currently connected; in
 * any other case, or on an error, it returns false. It compares the quoted form because the saved
 * configurations and the connection info both keep the name inside double quotes.
 */
using Android.Net.Wifi;
using Android.Content;
using pribeNor.Services.WifiInterfaces;
using pribeNor;

namespace telteNor.Droid
{
    public class WifiDisconnector : IWifiDisconnector
    {
        public bool DisconnectWifiNetwork(string ssid)
        {
            try
            {
                WifiManager wifiManager = (WifiManager)Android.App.Application.Context.GetSystemService(Context.WifiService);
                var configuredNetworks = wifiManager.ConfiguredNetworks;

                if (configuredNetworks != null)
                {
                    foreach (var network in configuredNetworks)
                    {
                        if (network.Ssid == "\"" + ssid + "\"" && wifiManager.ConnectionInfo?.SSID == network.Ssid)
                        {
                            // Disconnect drops the current link but keeps the saved configuration.
                            wifiManager.Disconnect();

                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error disconnecting from Wi-Fi: " + ex.Message);
            }

            return false;
        }
    }
}
