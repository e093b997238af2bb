using System;
using System.Device.Location;
using System.Net;
using System.Net.NetworkInformation;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.DTO.MA
{
    /// <summary>
    /// The common device record the Manager hands to the Agent.
    /// </summary>
    public class DeviceDTO
    {
        [JsonProperty(PropertyName = "deviceId")]
        public Guid DeviceId { get; set; }

        [JsonProperty(PropertyName = "deviceName")]
        public string DeviceName { get; set; }

        [JsonProperty(PropertyName = "deviceType")]
        public string DeviceType { get; set; }

        [JsonProperty(PropertyName = "geoLocation"), JsonConverter(typeof(GeoCoordinateConverter))]
        public GeoCoordinate GeoLocation { get; set; }

        [JsonProperty(PropertyName = "hint")]
        public string Hint { get; set; }

        [JsonProperty(PropertyName = "hostname")]
        public string Hostname { get; set; }

        [JsonProperty(PropertyName = "ipv4Address"), JsonConverter(typeof(IPAddressConverter))]
        public IPAddress IPv4Address { get; set; }

        [JsonProperty(PropertyName = "subnetMask"), JsonConverter(typeof(IPAddressConverter))]
        public IPAddress SubnetMask { get; set; }

        [JsonProperty(PropertyName = "gatewayAddress"), JsonConverter(typeof(IPAddressConverter))]
        public IPAddress GatewayAddress { get; set; }

        [JsonProperty(PropertyName = "ipv6Address"), JsonConverter(typeof(IPAddressConverter))]
        public IPAddress IPv6Address { get; set; }

        [JsonProperty(PropertyName = "location")]
        public string Location { get; set; }

        [JsonProperty(PropertyName = "manufacturer")]
        public string Manufacturer { get; set; }

        [JsonProperty(PropertyName = "note")]
        public string Note { get; set; }

        [JsonProperty(PropertyName = "organization")]
        public string Organization { get; set; }

        [JsonProperty(PropertyName = "physicalAddress"), JsonConverter(typeof(PhysicalAddressConverter))]
        public PhysicalAddress PhysicalAddress { get; set; }

        [JsonProperty(PropertyName = "productName")]
        public string ProductName { get; set; }

        [JsonProperty(PropertyName = "serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty(PropertyName = "timezone"), JsonConverter(typeof(TimeZoneConverter))]
        public TimeZoneInfo Timezone { get; set; }

        public DeviceDTO()
        {
        }

        /// <summary>
        /// Copies the common device fields of i_from.
        /// </summary>
        public DeviceDTO(DeviceDTO i_from)
        {
            DeviceId = i_from.DeviceId;
            DeviceName = i_from.DeviceName;
            DeviceType = i_from.DeviceType;
            GeoLocation = i_from.GeoLocation;
            Hint = i_from.Hint;
            Hostname = i_from.Hostname;
            IPv4Address = i_from.IPv4Address;
            SubnetMask = i_from.SubnetMask;
            GatewayAddress = i_from.GatewayAddress;
            IPv6Address = i_from.IPv6Address;
            Location = i_from.Location;
            Manufacturer = i_from.Manufacturer;
            Note = i_from.Note;
            Organization = i_from.Organization;
            PhysicalAddress = i_from.PhysicalAddress;
            ProductName = i_from.ProductName;
            SerialNumber = i_from.SerialNumber;
            Timezone = i_from.Timezone;
        }

        /// <summary>
        /// The address to reach the device at: IPv4 when known, else IPv6.
        /// </summary>
        public IPAddress GetAddress()
        {
            return IPv4Address ?? IPv6Address;
        }
    }
}
