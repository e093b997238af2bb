using System;
using System.Net;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Node.Storage.Model
{
    /// <summary>
    /// A device with the time of its latest backup of one type.
    /// </summary>
    public class DeviceWithLatestBackupStorage
    {
        [JsonProperty("lastUpdate")]
        public DateTime LastUpdate { get; set; }

        [JsonProperty("deviceId")]
        public Guid DeviceId { get; set; }

        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }

        [JsonProperty("productName")]
        public string ProductName { get; set; }

        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("ipv4Address")]
        [JsonConverter(typeof(IPAddressConverter))]
        public IPAddress IPv4Address { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("organization")]
        public string Organization { get; set; }

        [JsonProperty("deviceType")]
        public string DeviceType { get; set; }
    }
}
