/*
 * Contract for dropping a named Wi-Fi network, reporting success synchronously.
 */
namespace pribeNor.Services.WifiInterfaces
{
    public interface IWifiDisconnector
    {

        bool DisconnectWifiNetwork(string ssid);
    }
}
