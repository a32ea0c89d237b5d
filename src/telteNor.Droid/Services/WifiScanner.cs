/*
 * Returns the SSIDs from WifiManager's most recently stored scan results without starting a new
 * scan. An error or missing results gives an empty list, and duplicate names are kept as reported.
 */
using Android.Net.Wifi;

using pribeNor.Services.WifiInterfaces;


namespace telteNor.Droid
{
    public class WifiScanner : IWifiScanner
    {
        public async Task<List<string>> ScanWifiNetworks()
        {
            List<string> ssidList = new List<string>();

            try
            {
                WifiManager wifiManager = (WifiManager)Android.App.Application.Context
                    .GetSystemService(Android.Content.Context.WifiService);
                var scanResults = wifiManager.ScanResults;

                if (scanResults != null)
                {
                    foreach (var scanResult in scanResults)
                    {
                        ssidList.Add(scanResult.Ssid);
                    }
                }
            }
            catch 
            {
            }

            return ssidList;
        }
    }
}
