/*
 * Flattens one CounterByDevice into a JSON row: device identity fields followed by counts aligned
 * to a given list of column dates. Every identity field is read with null propagation, so a null
 * byDevice or a null Device yields a row whose fields are all null rather than an exception. The
 * Counters sequence is a deferred LINQ Select. It is evaluated only when enumerated, for example
 * during serialization, and it reads byDevice and counterColumnTitles at that moment.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device.Base;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device
{
    /// <summary>
    /// Data set to be used as columns in the table component to facilitate transposed lists
    /// </summary>
    public class CounterByDeviceAndFrequency
    {
        public CounterByDeviceAndFrequency()
        { }

        public CounterByDeviceAndFrequency(CounterByDevice byDevice, IEnumerable<DateTime> counterColumnTitles)
        {
     

            DeviceId = byDevice?.Device?.DeviceId;
            DeviceName = byDevice?.Device?.DeviceName;
            SerialNumber = byDevice?.Device?.SerialNumber;
            ProductName = byDevice?.Device?.ProductName;
            Manufacturer = byDevice?.Device?.Manufacturer;
            IPv4Address = byDevice?.Device?.IPv4Address;
            IPv6Address = byDevice?.Device?.IPv6Address;
            Hostname = byDevice?.Device?.Hostname;
            // A device with no physical address leaves MacAddress null
            // instead of throwing.
            MacAddress = byDevice?.Device?.PhysicalAddress?.ToString();
            // Each column date picks the first counter whose Date equals it exactly, and a missing
            // date gives null, so the list always has one entry per column: columns d1 and d2,
            // with a single counter at d2 whose Count is 5, give [null, 5].
            Counters = counterColumnTitles.Select(x =>
            {
                 return byDevice?.Counters?.FirstOrDefault(y => x == y.Date)?.Count;
            });
        }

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

        /// <summary>
        /// Unlike the other fields, both IP addresses have public setters, and both are written
        /// through IPAddressConverter instead of the default serializer.
        /// </summary>
        [JsonProperty(PropertyName = "ipv4Address"), JsonConverter(typeof(IPAddressConverter))]
        public System.Net.IPAddress IPv4Address { get; set; }

        [JsonProperty(PropertyName = "ipv6Address"), JsonConverter(typeof(IPAddressConverter))]
        public System.Net.IPAddress IPv6Address { get; set; }

        [JsonProperty(PropertyName = "hostname")]
        public string Hostname { get; internal set; }

        [JsonProperty(PropertyName = "macAddress")]
        public string MacAddress { get; internal set; }

        [JsonProperty(PropertyName = "counters")]
        public IEnumerable<long?> Counters { get; set; } = new List<long?>();
    }
}
