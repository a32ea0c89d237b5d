/*
 * Joins a WPA-PSK network by adding a WifiConfiguration to WifiManager, enabling it and asking for
 * a reconnect. It returns true as soon as the network is added and enabled, not once the link is
 * up, and false if the network is rejected or an error occurs.
 */
using Android.App;
using Android.Net.Wifi;
using static Android.Provider.Telephony;

using pribeNor;
using pribeNor.Services.WifiInterfaces;


namespace telteNor.Droid
{
    public class WifiConnector : IWifiConnector
    {
        public async Task<bool> ConnectToWifiNetwork(string ssid, string password)
        {
            try
            {
                // WifiConfiguration expects the SSID and the key inside double quotes, so MyNet
                // becomes "MyNet" with the quotes included.
                WifiConfiguration wifiConfig = new WifiConfiguration
                {
                    Ssid = "\"" + ssid + "\"",
                    PreSharedKey = "\"" + password + "\""
                };
                wifiConfig.AllowedKeyManagement.Set((int)KeyManagementType.WpaPsk);

                WifiManager wifiManager = (WifiManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.WifiService);
                int networkId = wifiManager.AddNetwork(wifiConfig);

                // AddNetwork returns -1 when it rejects the configuration.
                if (networkId != -1)
                {
                    wifiManager.EnableNetwork(networkId, true);
                    wifiManager.Reconnect();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error connecting to Wi-Fi: " + ex.Message);
            }

            return false;
        }
    }
}
