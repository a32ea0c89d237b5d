/*
 * Builds a Swish purchase order from the amount and currency, posts it as JSON with a bearer token
 * to the Swedbank Pay base address, and returns the status field of the reply. The base address,
 * token and payee id are read from Preferences on every call, so a change to them applies to the
 * next payment.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace pribeNor.Services.Payment
{
    // Creates Swish payment orders at Swedbank Pay (POST /psp/paymentorders).
    public class SwedbankPayService
    {
        private static readonly HttpClient httpClient = new HttpClient();

        public SwedbankPayService()
        {
        }

        // Returns the payment order's status as Swedbank Pay answers it; throws on a non-success answer.
        public async Task<string> InitiateSwishPaymentAsync(decimal amount, string currency)
        {
            string baseUrl = Preferences.Get("SwedbankPayUrl", "https://api.externalintegration.payex.com");
            string token = Preferences.Get("SwedbankPayToken", "");
            string payeeId = Preferences.Get("SwedbankPayPayeeId", "");

            // The amount is rounded to whole minor units with decimal.Round, which rounds halves
            // to even. For example, 12.345 SEK gives 1234.5, which becomes 1234. The payee
            // reference is the first 30 hex digits of a new GUID, so it is different on each call.
            var order = new
            {
                paymentorder = new
                {
                    operation = "Purchase",
                    instrument = "Swish",
                    currency = currency,
                    amount = (long)decimal.Round(amount * 100), // minor units: 100 SEK is 10000
                    vatAmount = 0,
                    description = "Belrolio charging",
                    userAgent = "pribeNor",
                    language = "sv-SE",
                    payeeInfo = new
                    {
                        payeeId = payeeId,
                        payeeReference = Guid.NewGuid().ToString("N").Substring(0, 30)
                    }
                }
            };

            // TrimEnd stops a base address that ends in a slash from producing a double slash
            // before psp.
            using var request = new HttpRequestMessage(HttpMethod.Post, baseUrl.TrimEnd('/') + "/psp/paymentorders");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            request.Content = new StringContent(JsonConvert.SerializeObject(order), Encoding.UTF8, "application/json");

            using var response = await httpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();

            var answer = JObject.Parse(await response.Content.ReadAsStringAsync());
            // A reply without paymentorder or status gives null instead of throwing. A non-success
            // answer has already thrown at EnsureSuccessStatusCode.
            return (string)answer["paymentorder"]?["status"];
        }
    }
}
