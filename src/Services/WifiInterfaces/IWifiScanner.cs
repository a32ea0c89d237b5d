/*
 * Contract for asynchronously listing the SSIDs of nearby Wi-Fi networks.
 */
namespace pribeNor.Services.WifiInterfaces
{
    public interface IWifiScanner
    {
        Task<List<string>> ScanWifiNetworks();
    }
}
