/*
 * Persists charger-terminal settings and per-port state as strings in MAUI Preferences, so values
 * survive app restarts and every reader sees the same value. Each static property reads and writes
 * its own key, so any part of the app can set a value that another part later reads, with no
 * instance needed. The private constants only supply the fallback returned when a key has never
 * been written; they are not the keys.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace pribeNor.Models
{
    class ChargePointTerminalModel
    {
        //Preferences
        private const string mqttConnection = "";
        private const string port2exists = "";
        private const string port0Status = "";
        private const string port1Status = "";
        private const string port2Status = "";
        private const string usecloud = "";
        private const string wssteering = "";
        /// <summary>
        /// These two defaults hold non-empty text, and PortTransactionId1 and PortTransactionId2
        /// return that text until a value has been stored.
        /// </summary>
        private const string porttransactionid1 = "connector1transactionId";
        private const string porttransactionid2 = "connector2transactionId";


        /// <summary>
        /// The key is nameof(MQTTConnection), the property name itself. Renaming the property would
        /// change the key and leave any stored value behind under the old name; the same holds for
        /// every property below.
        /// </summary>
        public static string MQTTConnection
        {
            get
            {
                return Microsoft.Maui.Storage.Preferences.Get(nameof(MQTTConnection), ChargePointTerminalModel.mqttConnection);
            }
            set
            {
                // Set writes straight through to the store with no cache in between, so the next
                // get anywhere reads this value.
                Microsoft.Maui.Storage.Preferences.Set(nameof(MQTTConnection), value);
            }
        }

        public static string Port2exists
        {
            get
            {
                return Microsoft.Maui.Storage.Preferences.Get(nameof(Port2exists), ChargePointTerminalModel.port2exists);
            }
            set
            {
                Microsoft.Maui.Storage.Preferences.Set(nameof(Port2exists), value);
            }
        }

        /// <summary>
        /// Port0Status, Port1Status and Port2Status follow one pattern with separate keys, so each
        /// port's status is stored and read independently.
        /// </summary>
        public static string Port0Status
        {
            get
            {
                return Microsoft.Maui.Storage.Preferences.Get(nameof(Port0Status), ChargePointTerminalModel.port0Status);
            }
            set
            {
                Microsoft.Maui.Storage.Preferences.Set(nameof(Port0Status), value);
            }
        }

        public static string Port1Status
        {
            get
            {
                return Microsoft.Maui.Storage.Preferences.Get(nameof(Port1Status), ChargePointTerminalModel.port1Status);
            }
            set
            {
                Microsoft.Maui.Storage.Preferences.Set(nameof(Port1Status), value);
            }
        }

        public static string Port2Status
        {
            get
            {
                return Microsoft.Maui.Storage.Preferences.Get(nameof(Port2Status), ChargePointTerminalModel.port2Status);
            }
            set
            {
                Microsoft.Maui.Storage.Preferences.Set(nameof(Port2Status), value);
            }
        }

        public static string UseCloud
        {
            get
            {
                return Microsoft.Maui.Storage.Preferences.Get(nameof(UseCloud), ChargePointTerminalModel.usecloud);
            }
            set
            {
                Microsoft.Maui.Storage.Preferences.Set(nameof(UseCloud), value);
            }
        }

        public static string WSSteering
        {
            get
            {
                return Microsoft.Maui.Storage.Preferences.Get(nameof(WSSteering), ChargePointTerminalModel.wssteering);
            }
            set
            {
                Microsoft.Maui.Storage.Preferences.Set(nameof(WSSteering), value);
            }
        }

        /// <summary>
        /// Setting this overwrites the stored id; any read after a set returns the stored value,
        /// not the constant default.
        /// </summary>
        public static string PortTransactionId1
        {
            get
            {
                return Microsoft.Maui.Storage.Preferences.Get(nameof(PortTransactionId1), ChargePointTerminalModel.porttransactionid1);
            }
            set
            {
                Microsoft.Maui.Storage.Preferences.Set(nameof(PortTransactionId1), value);
            }
        }

        public static string PortTransactionId2
        {
            get
            {
                return Microsoft.Maui.Storage.Preferences.Get(nameof(PortTransactionId2), ChargePointTerminalModel.porttransactionid2);
            }
            set
            {
                Microsoft.Maui.Storage.Preferences.Set(nameof(PortTransactionId2), value);
            }
        }

        //End of Preferences
    }
}
