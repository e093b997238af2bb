/*
 * Response model for one device's status summary, serialized with Newtonsoft.Json under camelCase
 * property names. Both IP addresses go through IPAddressConverter. The identity fields have
 * internal setters, so only code in this assembly can set them, while the addresses and
 * percentages are publicly settable.
 */
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device.Base;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device
{
    public class StatusSummary
    {
        [JsonProperty(PropertyName = "deviceId")]
        public Guid? DeviceId { get; internal set; }

        [JsonProperty(PropertyName = "deviceName")]
        public string DeviceName { get; internal set; }

        [JsonProperty(PropertyName = "serialNumber")]
        public string SerialNumber { get; internal set; }

        [JsonProperty(PropertyName = "productName")]
        public string ProductName { get; internal set; }

        [JsonProperty(PropertyName = "manufacturer")]
        public string Manufacturer { get; internal set; }

        [JsonProperty(PropertyName = "ipv4Address")]
        [JsonConverter(typeof(IPAddressConverter))]
        public IPAddress IPv4Address { get; set; }

        [JsonProperty(PropertyName = "ipv6Address")]
        [JsonConverter(typeof(IPAddressConverter))]
        public IPAddress IPv6Address { get; set; }

        [JsonProperty(PropertyName = "hostname")]
        public string Hostname { get; internal set; }

        [JsonProperty(PropertyName = "macAddress")]
        public string MacAddress { get; internal set; }

        /// <summary>
        /// Holds one nullable value per frequency period, in sequence order. A null marks a period
        /// with no value.
        /// </summary>
        [JsonProperty(PropertyName = "percentByFrequency")]
        public IEnumerable<double?> PercentByFrequency { get; set; }
    }
}
