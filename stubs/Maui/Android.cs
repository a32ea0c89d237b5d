// Stand-in for the Android API that the Droid files call: attributes, the application, activity and context,
// and a WifiManager with friends that hold plain state.
namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessWifiState = "android.permission.ACCESS_WIFI_STATE";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.OS
{
    public class Bundle { }

    public enum BuildVersionCodes { M = 23, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at Tiramisu (33) in this stub, where Android reports the API level of the
            /// running device.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string WifiService = "wifi";

        static readonly Net.Wifi.WifiManager wifiManager = new();

        public object GetSystemService(string name) => name == WifiService ? wifiManager : null;
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800, Density = 0x1000 }

    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Application : Content.Context
    {
        public Application(IntPtr javaReference, Runtime.JniHandleOwnership transfer) { }

        public static Content.Context Context { get; } = new();

        public virtual void OnCreate() { }
    }

    public class Activity : Content.Context
    {
        protected virtual void OnCreate(OS.Bundle savedInstanceState) { }

        internal void Create() => OnCreate(null);
    }
}

namespace Android.Provider
{
    public static class Telephony { }
}

namespace Android.Net.Wifi
{
    public enum KeyManagementType { WpaPsk }

    public class WifiConfiguration
    {
        public string Ssid { get; set; }
        public string PreSharedKey { get; set; }
        public Java.Util.BitSet AllowedKeyManagement { get; } = new();
    }

    public class WifiInfo
    {
        public string SSID { get; set; }
        public string BSSID { get; set; }
        public int Frequency { get; set; }
    }

    public class ScanResult
    {
        public string Ssid { get; set; }
    }

    public class WifiManager
    {
        public bool IsWifiEnabled { get; set; }
        public WifiInfo ConnectionInfo { get; set; }
        public IList<WifiConfiguration> ConfiguredNetworks { get; } = new List<WifiConfiguration>();
        public IList<ScanResult> ScanResults { get; } = new List<ScanResult>();

        public int AddNetwork(WifiConfiguration config)
        {
            ConfiguredNetworks.Add(config);
            return ConfiguredNetworks.Count - 1;
        }

        public bool EnableNetwork(int netId, bool attemptConnect)
        {
            if (netId < 0 || netId >= ConfiguredNetworks.Count)
                return false;
            // Connects at once and synchronously in this stub, while Android only starts a
            // connection attempt.
            ConnectionInfo = new WifiInfo { SSID = ConfiguredNetworks[netId].Ssid };
            return true;
        }

        public bool Reconnect() => ConnectionInfo != null;

        public bool Disconnect()
        {
            ConnectionInfo = null;
            return true;
        }
    }
}

namespace Java.Util
{
    public class BitSet
    {
        readonly HashSet<int> bits = new();

        public void Set(int bitIndex) => bits.Add(bitIndex);
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>
        /// Does nothing in this stub; Android shows the permission prompt and reports the answer
        /// through the activity's result callback.
        /// </summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) { }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// Ignores the context and which permission is asked and answers from
        /// Phone.PermissionsGranted, where Android checks that one permission for the app.
        /// </summary>
        public static Android.Content.PM.Permission CheckSelfPermission(Android.Content.Context context, string permission) =>
            Microsoft.Maui.Devices.Phone.PermissionsGranted ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
    }
}
