/*
 * Keeps status and error texts for the Bluetooth search and the two server connections in MAUI
 * Preferences, so a message set in one part of the app can be read and shown by another. The
 * instance Set methods only forward to the static properties. A caller holding an ErrorModels
 * object and one using the class directly therefore share the same stored text.
 */
using System.Threading;
using Plugin.BLE.Abstractions.Contracts;
using Microsoft.Maui.Storage;

namespace pribeNor.Models
{
    public class ErrorModels
    {
        //Preferences
        private const string bleSearch = "";
        private const string teltenoruConnection = "";
        private const string evThingConnection = "";

        /// <summary>
        /// DeviceSearch.BLEDeviceSearch writes this as it moves through its steps, and its catch
        /// block checks this text to decide whether to replace it.
        /// </summary>
        public static string BLESearch
        {
            get
            {
                return Microsoft.Maui.Storage.Preferences.Get(nameof(BLESearch), ErrorModels.bleSearch);
            }
            set
            {
                Microsoft.Maui.Storage.Preferences.Set(nameof(BLESearch), value);
            }
        }

        // Metod för att uppdatera gemensam feltext
        public void SettelteNorUConnection(string teltenorConnection)
        {
            telteNorUConnection = teltenorConnection;
        }

        // Egenskap för att läsa gemensam feltext
        public static string telteNorUConnection
        {
            get
            {
                return Microsoft.Maui.Storage.Preferences.Get(nameof(telteNorUConnection), ErrorModels.teltenoruConnection);
            }
            set
            {
                Microsoft.Maui.Storage.Preferences.Set(nameof(telteNorUConnection), value);
            }
        }

        // Metod för att uppdatera gemensam feltext
        public void SetEvThingConnection(string evThingConnection)
        {
            EvThingConnection = evThingConnection;
        }

        // Egenskap för att läsa gemensam feltext
        public static string EvThingConnection
        {
            get
            {
                return Microsoft.Maui.Storage.Preferences.Get(nameof(EvThingConnection), ErrorModels.evThingConnection);
            }
            set
            {
                Microsoft.Maui.Storage.Preferences.Set(nameof(EvThingConnection), value);
            }
        }

        //End of Preferences

        CancellationTokenSource AppCancellationToken = new CancellationTokenSource();


    }
}
