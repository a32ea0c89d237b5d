using System.Collections.Generic;
using System.Threading.Tasks;

namespace pribeNor.Services.WifiInterfaces
{
    public interface IWiFiInfo
    {
        WiFiInfoDetails GetWiFiInfo();
    }

    public interface IWifiScanner
    {
        Task<List<string>> ScanWifiNetworks();
    }

    public interface IWifiConnector
    {
        Task<bool> ConnectToWifiNetwork(string ssid, string password);
    }

    public interface IWifiDisconnector
    {
        bool DisconnectWifiNetwork(string ssid);
    }

}
