using System;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Newtonsoft.Json;
using System.Net;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    /// <summary>
    ///     Class DeviceSupplyReport.
    /// </summary>
    public class DeviceSupplyReport
    {
        /// <summary>
        ///     Gets or sets the name of the device.
        /// </summary>
        /// <value>The name of the device.</value>
        [JsonProperty(PropertyName = "deviceName")]
        public string DeviceName { get; set; }

        /// <summary>
        ///     Gets or sets the serial number.
        /// </summary>
        /// <value>The serial number.</value>
        [JsonProperty(PropertyName = "serialNumber")]
        public string SerialNumber { get; internal set; }

        /// <summary>
        ///     Gets or sets the name of the product.
        /// </summary>
        /// <value>The name of the product.</value>
        [JsonProperty(PropertyName = "productName")]
        public string ProductName { get; set; }

        /// <summary>
        ///     Gets or sets the manufacturer.
        /// </summary>
        /// <value>The manufacturer.</value>
        [JsonProperty(PropertyName = "manufacturer")]
        public string Manufacturer { get; internal set; }

        /// <summary>
        ///     Gets or sets the ipv4 address.
        /// </summary>
        /// <value>The ipv4 address.</value>
        [JsonProperty(PropertyName = "ipv4Address")]
        [JsonConverter(typeof(IPAddressConverter))]
        public IPAddress IPv4Address { get; set; }

        /// <summary>
        ///     Gets or sets the ipv4long.
        /// </summary>
        /// <value>The ipv4long.</value>
        [JsonProperty(PropertyName = "ipv4long")]
        public long IPV4Long { get; set; }

        /// <summary>
        ///     Gets or sets the hostname.
        /// </summary>
        /// <value>The hostname.</value>
        [JsonProperty(PropertyName = "hostneme")]
        public string Hostname { get; set; }

        /// <summary>
        ///     Gets or sets the MAC address.
        /// </summary>
        /// <value>The MAC address.</value>
        [JsonProperty(PropertyName = "macAddress")]
        public string MacAddress { get; set; }

        /// <summary>
        ///     Gets or sets the device identifier.
        /// </summary>
        /// <value>The device identifier.</value>
        [JsonProperty(PropertyName = "deviceId")]
        public Guid DeviceId { get; set; } = Guid.Empty;

        /// <summary>
        ///     Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        /// <summary>
        ///     Gets or sets per mille.
        /// </summary>
        /// <value>Per Mille</value>
        [JsonProperty(PropertyName = "permille")]
        public int PerMille { get; set; }

        /// <summary>
        ///     Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        ///     Gets or sets the level.
        /// </summary>
        /// <value>The level.</value>
        [JsonProperty(PropertyName = "level")]
        public long Level { get; set; }

        /// <summary>
        ///     Gets or sets the maximum.
        /// </summary>
        /// <value>The maximum.</value>
        [JsonProperty(PropertyName = "max")]
        public long Max { get; set; }

        /// <summary>
        ///     Gets or sets at.
        /// </summary>
        /// <value>
        ///     At
        /// </value>
        [JsonProperty(PropertyName = "at")]
        public DateTime At { get; set; }

        /// <summary>
        ///     Gets or sets the last modified.
        /// </summary>
        /// <value>The last modified.</value>
        [JsonProperty(PropertyName = "lastModified")]
        public DateTime lastModified { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether this instance is consumed.
        /// </summary>
        /// <value><c>true</c> if this instance is consumed; otherwise, <c>false</c>.</value>
        [JsonProperty(PropertyName = "isconsumed")]
        public bool IsConsumed { get; set; }

        /// <summary>
        ///     Gets or sets the runout.
        /// </summary>
        /// <value>The runout.</value>
        [JsonProperty(PropertyName = "runout")]
        public DateTime Runout { get; set; }
    }
}
