// Stand-in for the MAUI Essentials members the app calls: in-memory Preferences and SecureStorage, Permissions and Geolocation that answer
// as the run says (Phone), and the exceptions the app catches.
using System.Collections.Concurrent;
using Microsoft.Maui.Devices;

namespace Microsoft.Maui.Storage
{
    public static class Preferences
    {
        /// <summary>
        /// Nothing here outlives the process, unlike MAUI, which keeps Preferences on the device
        /// between launches.
        /// </summary>
        static readonly ConcurrentDictionary<string, object> values = new();

        public static string Get(string key, string defaultValue) => values.TryGetValue(key, out var value) ? Convert.ToString(value) : defaultValue;

        public static bool Get(string key, bool defaultValue) => values.TryGetValue(key, out var value) ? Convert.ToBoolean(value) : defaultValue;

        public static void Set(string key, string value) => values[key] = value;

        public static void Set(string key, bool value) => values[key] = value;

        public static void Clear() => values.Clear();
    }

    // The phone's secure storage, kept apart from Preferences
    public static class SecureStorage
    {
        static readonly ConcurrentDictionary<string, string> values = new();

        public static Task<string> GetAsync(string key) => Task.FromResult(values.TryGetValue(key, out var value) ? value : null);

        public static Task SetAsync(string key, string value)
        {
            values[key] = value;
            return Task.CompletedTask;
        }

        public static void RemoveAll() => values.Clear();
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public enum PermissionStatus { Denied, Granted }

    public static class Permissions
    {
        public abstract class BasePermission { }

        public class LocationWhenInUse : BasePermission { }

        public class Bluetooth : BasePermission { }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(Phone.PermissionsGranted && !Phone.RefusedPermissions.Contains(typeof(TPermission).Name) ? PermissionStatus.Granted : PermissionStatus.Denied);

        /// <summary>
        /// No prompt is shown and the answer is the same as CheckStatusAsync, unlike MAUI, which
        /// asks the user when the status is not yet decided.
        /// </summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            CheckStatusAsync<TPermission>();
    }

    public static class Platform
    {
        public static Android.App.Activity CurrentActivity { get; internal set; }
    }

    public class FeatureNotSupportedException : NotSupportedException { }

    public class FeatureNotEnabledException : InvalidOperationException { }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }
}

namespace Microsoft.Maui.Devices.Sensors
{
    public enum GeolocationAccuracy { Best }

    public class GeolocationRequest
    {
        public GeolocationAccuracy DesiredAccuracy { get; set; }
        public TimeSpan Timeout { get; set; }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public static class Geolocation
    {
        // The position the run gives, or null when it gives none.
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            // Only PermissionsGranted is checked, so a LocationWhenInUse named in
            // RefusedPermissions does not throw here, and the request's accuracy and timeout are
            // ignored, whereas MAUI checks LocationWhenInUse and uses the request.
            if (!Phone.PermissionsGranted)
                throw new ApplicationModel.PermissionException("LocationWhenInUse permission was not granted");
            return Task.FromResult(Phone.Location);
        }
    }
}
