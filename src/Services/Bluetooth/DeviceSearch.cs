/*
 * Scans for nearby Bluetooth LE devices and returns, as an array, those that have a name plus any
 * devices the adapter already has connected. Progress is written to ErrorModels.BLESearch so other
 * parts of the app can show it. Permission is checked first; a refusal throws to the catch, which
 * returns null, so callers must handle a null result.
 */
using pribeNor.Models;
using Microsoft.Maui.Controls;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Enumerations;
using Plugin.BLE.Abstractions.EventArgs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Plugin.BLE;

namespace pribeNor.Services.Bluetooth
{
    public class DeviceSearch
    {
        /// <summary>
        /// The list is reused across calls: it is cleared at the start of each scan, and ToArray
        /// hands callers a copy so they don't see later changes.
        /// </summary>
        private readonly List<IDevice> _gattDevices = new List<IDevice>();

        private IAdapter _bluetoothAdapter; // Instansvariabel för Bluetooth-adaptern

        public async Task<IDevice[]> BLEDeviceSearch()
        {
            try
            {
                ErrorModels.BLESearch = "Searching...";
                // Begär nödvändig plats- och Bluetooth-behörighet
                if (!await BluetoothPermissions.PermissionsGrantedAsync())
                {
                    ErrorModels.BLESearch = "Local Permission Refused";
                    // This is thrown only to reach the catch; the refusal text survives because
                    // the catch replaces only the Searching... text.
                    throw new Exception();
                }

                // Initialisera och uppdatera Bluetooth-adaptern
                _bluetoothAdapter = CrossBluetoothLE.Current.Adapter;

                // Registrera event-hanterare för enhetens upptäckt, för den här sökningen
                EventHandler<DeviceEventArgs> deviceDiscovered = (sender, foundBleDevice) =>
                {
                    // Devices without a name are skipped, so unnamed scan results never reach the
                    // list.
                    if (foundBleDevice.Device != null && !string.IsNullOrEmpty(foundBleDevice.Device.Name))
                    {
                        _gattDevices.Add(foundBleDevice.Device);
                    }
                };
                _bluetoothAdapter.DeviceDiscovered += deviceDiscovered;

                try
                {
                    _gattDevices.Clear();

                    // Starta enhetens skanning om den inte redan pågår
                    if (!_bluetoothAdapter.IsScanning)
                    {
                        // The scan is awaited, so devices keep arriving through the handler until
                        // scanning stops. If a scan is already running, none is started and the
                        // handler is removed right away.
                        await _bluetoothAdapter.StartScanningForDevicesAsync(null, null, false, default);
                    }
                }
                finally
                {
                    // Avregistrera event-hanteraren så att hanterare inte samlas på adaptern vid varje sökning
                    _bluetoothAdapter.DeviceDiscovered -= deviceDiscovered;
                }

                // Lägg till redan anslutna enheter i den registrerade enhetslistan, om skanningen inte redan hittat dem
                var alreadyConnectedDevices = _bluetoothAdapter.ConnectedDevices;
                foreach (var device in alreadyConnectedDevices)
                {
                    // Contains keeps a connected device that the scan already found from being
                    // listed twice.
                    if (!_gattDevices.Contains(device))
                        _gattDevices.Add(device);
                }
                ErrorModels.BLESearch = "Device(s) found";
                return _gattDevices.ToArray();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                if (ErrorModels.BLESearch == "Searching...")
                    ErrorModels.BLESearch = "Search failed";
                return null;
            }
        }
    }
}
