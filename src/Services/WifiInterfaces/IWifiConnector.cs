/*
 * Contract for joining a Wi-Fi network by name and password.
 */
namespace pribeNor.Services.WifiInterfaces
{
    public interface IWifiConnector
    {
        Task<bool> ConnectToWifiNetwork(string ssid, string password);
    }
}
