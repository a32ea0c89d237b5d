/*
 * Defines data classes for meter readings, devices and transactions returned over HTTP, with no
 * logic of their own.
 */
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using pribeNor.Models;

namespace pribeNor.Services.HTTP
{
    public class MeterData
    {
        public string DeviceId { get; set; }
        /// <summary>
        /// meterStart and meterStop are integers, while their difference is stored as a double.
        /// </summary>
        public int meterStart { get; set; }
        public int meterStop { get; set; }
        public double MeterValuesDifference { get; set; }
    }
    public class DeviceInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string CustomerId { get; set; }
        /// <summary>
        /// Active is nullable, so a missing or null value stays distinct from false.
        /// </summary>
        public bool? Active { get; set; }

    }

    // The latest transaction on a charger port, as telteNorU gives it
    public class LatestTransaction
    {
        public int id { get; set; }
        public int transactionId { get; set; }
    }

    // One transaction's figures, as telteNorU gives them (whCharged holds kWh)
    public class TransactionInfo
    {
        /// <summary>
        /// Every figure is kept as text, so cost, price and energy need parsing before any
        /// arithmetic.
        /// </summary>
        public string deviceName { get; set; }
        public string chargingDuration { get; set; }
        public string pricePerKwh { get; set; }
        public string whCharged { get; set; }
        public string totalCost { get; set; }
    }
}
