using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using pribeNor.Models;

namespace pribeNor.Services.HTTP
{
    // Talks to the telteNorU server over its REST API
    public class HTTPService
    {
        // One HttpClient for the whole app, as HttpClient is meant to be shared
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        // Text stays text: no strings turned into dates
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        // Logs in with the user's name and password, then reads the user and its customer
        public async Task<bool> Login()
        {
            try
            {
                var credentials = new { username = UserModel.Username, password = UserModel.Password };
                JToken login = Parse(await SendAsync(HttpMethod.Post, "/api/auth/login", credentials, null));
                string token = (string)login["token"];

                JToken user = Parse(await SendAsync(HttpMethod.Get, "/api/auth/user", null, token));
                string customerId = (string)user["customerId"]["id"];

                JToken customer = Parse(await SendAsync(HttpMethod.Get, $"/api/customer/{customerId}", null, token));

                // Everything was read, so store it
                ServerConnectionModels.JWTToken = token;
                ServerConnectionModels.RefreshToken = (string)login["refreshToken"];
                ServerConnectionModels.Scope = (string)user["authority"];
                ServerConnectionModels.TenantId = (string)user["tenantId"]["id"];
                ServerConnectionModels.CustomerId = customerId;
                UserModel.UserId = (string)user["id"]["id"];
                UserModel.CostumerId = customerId;
                UserModel.CostumerName = (string)customer["title"];
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // The chargers of the logged-in user's customer
        public async Task<List<DeviceInfo>> GetCustomerDevices()
        {
            try
            {
                return await GetDevicePages($"/api/customer/{ServerConnectionModels.CustomerId}/devices");
            }
            catch (Exception)
            {
                return null;
            }
        }

        // Every device of the tenant, ordered by "DeviceNames" or "DeviceIDs"
        public async Task<List<DeviceInfo>> GetAllDevices(string orderBy)
        {
            try
            {
                List<DeviceInfo> devices = await GetDevicePages("/api/tenant/devices");
                if (orderBy == "DeviceNames")
                {
                    devices = devices.OrderBy(d => d.Name, StringComparer.Ordinal).ToList();
                }
                else if (orderBy == "DeviceIDs")
                {
                    devices = devices.OrderBy(d => d.Id, StringComparer.Ordinal).ToList();
                }
                return devices;
            }
            catch (Exception)
            {
                return null;
            }
        }

        // Every device of the tenant that is active
        public async Task<List<DeviceInfo>> GetAllActiveDevices()
        {
            try
            {
                List<DeviceInfo> devices = await GetDevicePages("/api/tenant/deviceInfos");
                return devices.Where(d => d.Active == true).ToList();
            }
            catch (Exception)
            {
                return null;
            }
        }

        // The device's access token, used in the /api/v1/{token}/... calls
        public async Task<string> GetAccessToken(string deviceId)
        {
            try
            {
                JToken credentials = Parse(await SendAsync(HttpMethod.Get, $"/api/device/{deviceId}/credentials", null, ServerConnectionModels.JWTToken));
                return (string)credentials["credentialsId"];
            }
            catch (Exception)
            {
                return null;
            }
        }

        // [key, value] of a client or shared attribute, empty when the device has no such attribute
        public async Task<List<string>> GetAttributes(string token, string key)
        {
            try
            {
                string k = Uri.EscapeDataString(key);
                JToken attributes = Parse(await SendAsync(HttpMethod.Get, $"/api/v1/{Uri.EscapeDataString(token)}/attributes?clientKeys={k}&sharedKeys={k}", null, null));
                JToken value = attributes["client"]?[key] ?? attributes["shared"]?[key];
                if (value == null)
                {
                    return new List<string>();
                }
                return new List<string> { key, AsText(value) };
            }
            catch (Exception)
            {
                return null;
            }
        }

        // Posts client attributes of a device, true when the server took them
        public static async Task<bool> PostClientSideAttributesAsync(string token, object attributes)
        {
            try
            {
                return await SendAsync(HttpMethod.Post, $"/api/v1/{Uri.EscapeDataString(token)}/attributes", attributes, null) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Sends a two-way RPC to a device, returns the device's reply as text
        public async Task<string> SendRpcCommandAsync(string deviceId, string method, object parameters)
        {
            try
            {
                var body = new { method = method, @params = parameters };
                return await SendAsync(HttpMethod.Post, $"/api/rpc/twoway/{deviceId}", body, ServerConnectionModels.JWTToken);
            }
            catch (Exception)
            {
                return null;
            }
        }

        // Calls a port service script of a device, returns the reply's JSON value
        public async Task<object> ScriptCallAsync(string token, string method, object data, int port)
        {
            try
            {
                var body = new { method = method, @params = new { port = port, data = data } };
                return Parse(await SendAsync(HttpMethod.Post, $"/api/v1/{Uri.EscapeDataString(token)}/rpc", body, null));
            }
            catch (Exception)
            {
                return null;
            }
        }

        // The device's port services, each an address ending in /rest/api/1.0/cs/{id}_port{n}/
        public async Task<List<string>> GetWidgetInformation(string token, int page, int pageSize)
        {
            try
            {
                JToken widgets = Parse(await SendAsync(HttpMethod.Get, $"/api/v1/{Uri.EscapeDataString(token)}/widgets?page={page}&pageSize={pageSize}", null, null));
                return widgets.Select(w => (string)w).ToList();
            }
            catch (Exception)
            {
                return null;
            }
        }

        // The latest transaction on a charger port, null when there is none
        public async Task<LatestTransaction> GetLatestTransaction(string deviceName, int port)
        {
            try
            {
                string text = await SendAsync(HttpMethod.Get, $"/api/transactions/latest?deviceName={Uri.EscapeDataString(deviceName)}&connectorId={port}", null, ServerConnectionModels.JWTToken);
                return text == null ? null : JsonConvert.DeserializeObject<LatestTransaction>(text, settings);
            }
            catch (Exception)
            {
                return null;
            }
        }

        // The figures of one transaction
        public async Task<TransactionInfo> GetTransactionInfo(int transactionId)
        {
            try
            {
                string text = await SendAsync(HttpMethod.Get, $"/api/transactions/{transactionId}", null, ServerConnectionModels.JWTToken);
                return text == null ? null : JsonConvert.DeserializeObject<TransactionInfo>(text, settings);
            }
            catch (Exception)
            {
                return null;
            }
        }

        // Reads a device list page by page until the server says there is no more
        private static async Task<List<DeviceInfo>> GetDevicePages(string path)
        {
            var devices = new List<DeviceInfo>();
            int page = 0;
            while (true)
            {
                JToken result = Parse(await SendAsync(HttpMethod.Get, $"{path}?pageSize=100&page={page}", null, ServerConnectionModels.JWTToken));
                foreach (JToken d in result["data"])
                {
                    devices.Add(new DeviceInfo
                    {
                        Id = (string)d["id"]["id"],
                        Name = (string)d["name"],
                        CustomerId = (string)d["customerId"]?["id"],
                        Active = (bool?)d["active"]
                    });
                }
                if (result["hasNext"]?.Value<bool>() != true)
                {
                    return devices;
                }
                page++;
            }
        }

        // Sends one request to telteNorU; the answer's text, or null when it was not a success.
        // A jwt sends the user's login along.
        private static async Task<string> SendAsync(HttpMethod method, string path, object body, string jwt)
        {
            using var request = new HttpRequestMessage(method, new ServerConnectionModels().telteNorUhttpwPort + path);
            if (jwt != null)
            {
                request.Headers.Add("X-Authorization", "Bearer " + jwt);
            }
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            using var response = await client.SendAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }
            return await response.Content.ReadAsStringAsync();
        }

        private static JToken Parse(string text)
        {
            return JsonConvert.DeserializeObject<JToken>(text, settings);
        }

        // An attribute value as text: strings as they are, anything else as its JSON
        private static string AsText(JToken value)
        {
            if (value.Type == JTokenType.String)
            {
                return (string)value;
            }
            return value.ToString(Formatting.None);
        }
    }
}
