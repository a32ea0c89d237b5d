// Stands in for Plugin.BLE 3.x (the members the app calls) and the phone's Bluetooth radio.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    // The radio: the host program fills these with the names of the devices in range and of those already connected.
    public static class BluetoothRadio
    {
        public static List<string> InRange { get; } = new List<string>();

        public static List<string> Connected { get; } = new List<string>();
    }

    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new BluetoothLE();
    }

    internal sealed class BluetoothLE : IBluetoothLE
    {
        public IAdapter Adapter { get; } = new Adapter();
    }

    internal sealed class Adapter : IAdapter
    {
        public event EventHandler<DeviceEventArgs> DeviceDiscovered;

        public bool IsScanning { get; private set; }

        public IReadOnlyList<IDevice> ConnectedDevices => BluetoothRadio.Connected.Select(name => (IDevice)new Device(name)).ToList();

        // Raises DeviceDiscovered once per device in range, on the caller's thread, then completes.
        public Task StartScanningForDevicesAsync(ScanFilterOptions scanFilterOptions = null, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default)
        {
            IsScanning = true;
            try
            {
                // scanFilterOptions, allowDuplicatesKey and cancellationToken are ignored, and the
                // scan ends once the names in range are gone through. Plugin.BLE instead scans the
                // radio until its scan timeout or until the token is cancelled.
                foreach (var name in BluetoothRadio.InRange.ToList())
                {
                    var device = new Device(name);
                    if (deviceFilter == null || deviceFilter(device))
                    {
                        DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
                    }
                }
            }
            finally
            {
                IsScanning = false;
            }
            return Task.CompletedTask;
        }
    }

    internal sealed class Device : IDevice
    {
        public Device(string name) => Name = name;

        public string Name { get; }
    }
}

namespace Plugin.BLE.Abstractions
{
    public class ScanFilterOptions { }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    public interface IBluetoothLE
    {
        IAdapter Adapter { get; }
    }

    public interface IAdapter
    {
        event EventHandler<DeviceEventArgs> DeviceDiscovered;

        bool IsScanning { get; }

        IReadOnlyList<IDevice> ConnectedDevices { get; }

        Task StartScanningForDevicesAsync(ScanFilterOptions scanFilterOptions = null, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default);
    }

    public interface IDevice
    {
        string Name { get; }
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device { get; set; }
    }
}

namespace Plugin.BLE.Abstractions.Enumerations
{
    internal static class Namespace { }
}

namespace Plugin.BLE.Abstractions.Exceptions
{
    internal static class Namespace { }
}
