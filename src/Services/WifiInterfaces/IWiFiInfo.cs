/*
 * Contract for reading the current Wi-Fi connection, which returns the SSID, BSSID, IP address and
 * channel in a plain data holder.
 */
namespace pribeNor.Services.WifiInterfaces
{
    public interface IWiFiInfo
    {
        WiFiInfoDetails GetWiFiInfo();
    }

    public class WiFiInfoDetails
    {
        public string? SSID { get; set; }
        public string? BSSID { get; set; }
        public string? IpAddress { get; set; }
        public int Channel { get; set; }
    }
}
