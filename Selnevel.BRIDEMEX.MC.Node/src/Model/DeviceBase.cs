using System;
using System.Device.Location;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    /// <summary>
    /// A managed node (device) as the Manager keeps it; stored in SYS_Devices.
    /// </summary>
    public class DeviceBase
    {
        /// <summary>
        /// Stored as a number in SYS_Devices.State; 0 (Managed) is what the queries select.
        /// </summary>
        public enum DeviceState
        {
            Managed = 0,
            Removed = 1,
        }

        public DeviceBase()
        {
        }

        public DeviceBase(Guid i_id)
        {
            DeviceId = i_id;
        }

        [JsonProperty("regionId")]
        public Guid RegionId { get; set; }

        [JsonProperty("agentId")]
        public Guid AgentId { get; set; }

        [JsonProperty("creationDate")]
        public DateTime CreationDate { get; set; }

        [JsonProperty("deviceId")]
        public Guid DeviceId { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Same value as DeviceId (the id a group member is listed by).
        /// </summary>
        [JsonIgnore]
        public Guid UniqueId => DeviceId;

        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }

        [JsonProperty("deviceType")]
        public string DeviceType { get; set; }

        [JsonProperty("geoLocation")]
        [JsonConverter(typeof(GeoCoordinateConverter))]
        public GeoCoordinate GeoLocation { get; set; }

        [JsonProperty("hint")]
        public string Hint { get; set; }

        [JsonProperty("hostname")]
        public string Hostname { get; set; }

        [JsonProperty("ipv4Address")]
        [JsonConverter(typeof(IPAddressConverter))]
        public IPAddress IPv4Address { get; set; }

        [JsonProperty("subnetMask")]
        [JsonConverter(typeof(IPAddressConverter))]
        public IPAddress SubnetMask { get; set; }

        [JsonProperty("gatewayAddress")]
        [JsonConverter(typeof(IPAddressConverter))]
        public IPAddress GatewayAddress { get; set; }

        [JsonProperty("ipv6Address")]
        [JsonConverter(typeof(IPAddressConverter))]
        public IPAddress IPv6Address { get; set; }

        [JsonProperty("localIndex")]
        public string LocalIndex { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }

        [JsonProperty("note")]
        public string Note { get; set; }

        [JsonProperty("organization")]
        public string Organization { get; set; }

        [JsonProperty("physicalAddress")]
        [JsonConverter(typeof(PhysicalAddressConverter))]
        public PhysicalAddress PhysicalAddress { get; set; }

        [JsonProperty("productName")]
        public string ProductName { get; set; }

        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("state")]
        public DeviceState State { get; set; }

        [JsonProperty("timezone")]
        [JsonConverter(typeof(TimeZoneConverter))]
        public TimeZoneInfo Timezone { get; set; }

        [JsonProperty("link")]
        public string Link { get; set; }

        [JsonProperty("receivedDate")]
        public DateTime ReceivedDate { get; set; } = new DateTime(1, 1, 1);

        [JsonProperty("status")]
        [JsonConverter(typeof(StringEnumConverter))]
        public DevStatus Status { get; set; } = DevStatus.Unknown;

        [JsonProperty("severity")]
        public DeviceStatusDTO.SeverityLevel Severity { get; set; }

        [JsonProperty("training")]
        public DeviceStatusDTO.TrainingLevel Training { get; set; } = DeviceStatusDTO.TrainingLevel.None;

        /// <summary>
        /// True when the device has an IPv4 address to be reached at.
        /// </summary>
        public bool CanSpeakIpv4()
        {
            return IPv4Address != null && IPv4Address.AddressFamily == AddressFamily.InterNetwork;
        }
    }
}
