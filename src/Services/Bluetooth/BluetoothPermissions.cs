/*
 * Asks for location-when-in-use permission first, and for Bluetooth permission only once location
 * is granted. It returns true only when the last status checked is granted.
 */
using Microsoft.Maui.ApplicationModel;
using System.Threading.Tasks;

namespace pribeNor.Services.Bluetooth
{
    public class BluetoothPermissions
    {
        public static async Task<bool> PermissionsGrantedAsync()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

            if (status != PermissionStatus.Granted)
                status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

            // If location is refused, Bluetooth is never requested and the method returns false.
            if (status == PermissionStatus.Granted && await Permissions.CheckStatusAsync<Permissions.Bluetooth>() != PermissionStatus.Granted)
                status = await Permissions.RequestAsync<Permissions.Bluetooth>();

            return status == PermissionStatus.Granted;
        }
    }
}
