/*
 * Holds server connection settings. Persisted values live in MAUI Preferences, while the MQTT
 * credentials and plain host addresses are public instance fields fixed in code and reset on each
 * new instance. telteNorUhttpwPort and EvThing are instance properties, yet they read and write
 * the shared Preferences store, so a value set through one instance is seen by every other
 * instance and after a restart. The token, scope, tenant and customer values are static and
 * default to their private constants until stored.
 */
using System.Text.Json;
using System.Net.Http;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;

namespace pribeNor.Models
{
    public class ServerConnectionModels
    {
        //Preferences
        private const string jwtToken = "";
        private const string refreshToken = "";
        private const string scope = "";
        private const string tenantId = "";
        private const string customerId = "";
        /// <summary>
        /// telteNorUhttpwPort and EvThing return these two defaults until a different address has
        /// been stored under their keys.
        /// </summary>
        private const string teltenoruhttpwport = "http://203.0.113.10:8080";
        private const string evThing = "cloud.charging-platform.example";

        /// <summary>
        /// These are plain fields, not persisted: changes last only for this instance and are never
        /// written to Preferences.
        /// </summary>
        public string MQTTUsername = "mqttuser";
        public string MQTTPassword = "<MQTT_PASSWORD>";
        public string telteNorU = "203.0.113.10";
        public string telteNorUwPort = "203.0.113.10:8080";
        public string telteNorUhttp = "http://203.0.113.10/";

        // Read from Preferences so a run can point the app at another machine
        public string telteNorUhttpwPort
        {
            get
            {
                // A stored value wins over the constant; Preferences.Get falls back only when the
                // key has never been set or was removed.
                return Microsoft.Maui.Storage.Preferences.Get(nameof(telteNorUhttpwPort), ServerConnectionModels.teltenoruhttpwport);
            }
            set
            {
                Microsoft.Maui.Storage.Preferences.Set(nameof(telteNorUhttpwPort), value);
            }
        }

        public string EvThing
        {
            get
            {
                return Microsoft.Maui.Storage.Preferences.Get(nameof(EvThing), ServerConnectionModels.evThing);
            }
            set
            {
                Microsoft.Maui.Storage.Preferences.Set(nameof(EvThing), value);
            }
        }

        //Preferences
        public static string JWTToken
        {
            get
            {
                return Microsoft.Maui.Storage.Preferences.Get(nameof(JWTToken), ServerConnectionModels.jwtToken);
            }
            set
            {
                Microsoft.Maui.Storage.Preferences.Set(nameof(JWTToken), value);
            }
        }

        public static string RefreshToken
        {
            get
            {
                return Microsoft.Maui.Storage.Preferences.Get(nameof(RefreshToken), ServerConnectionModels.refreshToken);
            }
            set
            {
                Microsoft.Maui.Storage.Preferences.Set(nameof(RefreshToken), value);
            }
        }

        public static string Scope
        {
            get
            {
                return Microsoft.Maui.Storage.Preferences.Get(nameof(Scope), ServerConnectionModels.scope);
            }
            set
            {
                Microsoft.Maui.Storage.Preferences.Set(nameof(Scope), value);
            }
        }

        public static string TenantId
        {
            get
            {
                return Microsoft.Maui.Storage.Preferences.Get(nameof(TenantId), ServerConnectionModels.tenantId);
            }
            set
            {
                Microsoft.Maui.Storage.Preferences.Set(nameof(TenantId), value);
            }
        }

        public static string CustomerId
        {
            get
            {
                return Microsoft.Maui.Storage.Preferences.Get(nameof(CustomerId), ServerConnectionModels.customerId);
            }
            set
            {
                Microsoft.Maui.Storage.Preferences.Set(nameof(CustomerId), value);
            }
        }

        //End of Preferences
    }
}
