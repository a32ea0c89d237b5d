/*
 * Android reader of the current Wi-Fi connection. On Android 6 and later it first checks the Wi-Fi
 * state and fine location permissions. If either is missing, it asks for both and returns null, so
 * the caller must call again after the user answers. Otherwise it queries WifiManager and converts
 * the link frequency into a channel number.
 */
using pribeNor.Services.WifiInterfaces;
using Android.Net.Wifi;
using Android.OS;
using Android;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using static Android.Provider.Telephony;
using Microsoft.Maui.Controls.Compatibility;

using pribeNor;


namespace telteNor.Droid
{
    public class WiFiImplementation : IWiFiInfo
    {
        public WiFiInfoDetails GetWiFiInfo()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                string[] permissions =
                {
                Manifest.Permission.AccessWifiState,
                Manifest.Permission.AccessFineLocation
            };

                foreach (string permission in permissions)
                {
                    if (ContextCompat.CheckSelfPermission(Android.App.Application.Context, permission) != Android.Content.PM.Permission.Granted)
                    {
                        // One missing permission is enough to request the whole set at once, with
                        // request code 1, and to give up for this call.
                        ActivityCompat.RequestPermissions(Microsoft.Maui.ApplicationModel.Platform.CurrentActivity, permissions, 1);
                        return null;
                    }
                }
            }

            var wifiManager = (Android.Net.Wifi.WifiManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.WifiService);
            // A disabled radio or a missing service falls through to the final null.
            if (wifiManager?.IsWifiEnabled == true)
            {
                var connectionInfo = wifiManager.ConnectionInfo;
                if (connectionInfo != null)
                {
                    // The SSID arrives wrapped in double quotes, which are stripped here.
                    return new WiFiInfoDetails
                    {
                        SSID = connectionInfo.SSID?.Replace("\"", ""),
                        BSSID = connectionInfo.BSSID,
                        Channel = GetChannel(connectionInfo.Frequency)
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Converts a frequency in MHz to a channel. In the 2.4 GHz band, channels are 5 MHz apart
        /// starting at 2412, so 2437 gives 6, and 2484 is the special channel 14. In the 5 GHz
        /// band, counting starts at 5170 as channel 34, so 5180 gives 36. Any other frequency gives
        /// -1.
        /// </summary>
        private int GetChannel(int frequency)
        {
            if (frequency >= 2412 && frequency <= 2484)
            {
                return frequency == 2484 ? 14 : (frequency - 2412) / 5 + 1;
            }
            else if (frequency >= 5170 && frequency <= 5825)
            {
                return (frequency - 5170) / 5 + 34;
            }
            else
            {
                return -1;
            }
        }
    }
}
