using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.Device.Location;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using static Selnevel.BRIDEMEX.MC.Node.Model.DeviceBase;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    /// <summary>
    /// Device entity in Node
    /// </summary>
    public class DeviceBaseEntityWithAgentName
    {
        /// <summary>
        /// Device region ID
        /// </summary>
        public Guid RegionId { get; set; }

        /// <summary>
        /// Device agent ID
        /// </summary>
        public Guid AgentId { get; set; }

        /// <summary>
        /// Device instance creation date by agent
        /// </summary>
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Device instance ID created by agent
        /// </summary>
        public Guid DeviceId { get; set; }

        /// <summary>
        /// device name by type ID 
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Device class ID - printer/digital frame etc
        /// </summary>
        public string DeviceType { get; set; }

        /// <summary>
        /// device geo location in JSON format
        /// </summary>
        public string GeoLocation { get; set; }

        /// <summary>
        /// GPS Latitude
        /// </summary>
        public Double Latitude { get; set; }

        /// <summary>
        /// GPS Longitude 
        /// </summary>
        public double Longitude { get; set; }

        /// <summary>
        /// Hints to find device
        /// </summary>
        public string Hint { get; set; }

        /// <summary>
        /// hostname of the device 
        /// </summary>
        public string Hostname { get; set; }

        /// <summary>
        /// IPv4 address of the device 
        /// </summary>
        [FilterConverter(typeof(DeviceBaseEntityWithAgentName), nameof(IPv4Converter))]
        public long IPv4Address { get; set; }

        /// <summary>
        /// IPv4 subnet mask of the device 
        /// </summary>
        [FilterConverter(typeof(DeviceBaseEntityWithAgentName), nameof(IPv4Converter))]
        public long SubnetMask { get; set; }

        /// <summary>
        /// IPv4 gateway address of the device 
        /// </summary>
        [FilterConverter(typeof(DeviceBaseEntityWithAgentName), nameof(IPv4Converter))]
        public long GatewayAddress { get; set; }

      
        /// <summary>
        /// Turns a dotted address typed into a filter into the same long form the address columns
        /// are stored in, so filters compare like with like. The filter attributes find this method
        /// by name, so renaming it breaks them.
        /// </summary>
        public static string IPv4Converter(string address)
        {
            long ip = NetUtils.IPv4AddressToLong(IPAddress.Parse(address));
            return ip.ToString();
        }

        /// <summary>
        /// IPv6 address of the device 
        /// </summary>
        public string IPv6Address { get; set; }

        /// <summary>
        /// The physical location 
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// The local index
        /// </summary>
        public string LocalIndex { get; set; }

        /// <summary>
        /// device manufacturer
        /// </summary>
        public string Manufacturer { get; set; }

        /// <summary>
        /// miscellaneous note on the device
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// The device system owner 
        /// </summary>
        public string Organization { get; set; }

        /// <summary>
        /// Physical address, aka MAC 
        /// </summary>
        public string PhysicalAddress { get; set; }

        /// <summary>
        /// device product name  
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// device serial number 
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Device state (on/off etc) report by agent
        /// </summary>
        public int State { get; set; }

        /// <summary>
        /// Device timezone id 
        /// </summary>
        public string Timezone { get; set; }

        /// <summary>
        /// Link to device's web page 
        /// </summary>
        public string Link { get; set; }

        /// <summary>
        /// Device created (by manager) date 
        /// </summary>
        public DateTime ReceivedDate { get; set; }

        /// <summary>
        /// Device status 
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// Device highest alert severity code 
        /// </summary>
        public int Severity { get; set; }

        /// <summary>
        /// Device active alert training codes, 0 for no alert 
        /// </summary>
        public int Training { get; set; }

        /// <summary>
        /// Agent's name (owner of this device)
        /// </summary>
        public string AgentName { get; set; }

        /// <summary>
        /// Region's name (owner of this device)
        /// </summary>
        public string RegionName { get; set; }

        /// <summary>
        /// Alert codes
        /// </summary>
        public int[] AlertCodes { get; set; }

        /// <summary>
        /// Empty constructor
        /// </summary>
        public DeviceBaseEntityWithAgentName()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="deviceEntity"></param>
        public DeviceBaseEntityWithAgentName(
            DeviceBaseEntity deviceEntity,
            string agentName,
            string regionName
            ) : this()
        {
            // Copies the stored record field by field. A field added to the entity must be added
            // here as well, or it stays at its default.
            RegionId = deviceEntity.RegionId;
            AgentId = deviceEntity.AgentId;
            CreationDate = deviceEntity.CreationDate;
            DeviceId = deviceEntity.DeviceId;
            DeviceName = deviceEntity.DeviceName;
            DeviceType = deviceEntity.DeviceType;
            GeoLocation = deviceEntity.GeoLocation;
            Latitude = deviceEntity.Latitude;
            Longitude = deviceEntity.Longitude;
            Hint = deviceEntity.Hint;
            Hostname = deviceEntity.Hostname;
            IPv4Address = deviceEntity.IPv4Address;
            SubnetMask = deviceEntity.SubnetMask;
            GatewayAddress = deviceEntity.GatewayAddress;
            IPv6Address = deviceEntity.IPv6Address;
            LocalIndex = deviceEntity.LocalIndex;
            Location = deviceEntity.Location;
            Manufacturer = deviceEntity.Manufacturer;
            Note = deviceEntity.Note;
            Organization = deviceEntity.Organization;
            PhysicalAddress = deviceEntity.PhysicalAddress;
            ProductName = deviceEntity.ProductName;
            SerialNumber = deviceEntity.SerialNumber;
            State = deviceEntity.State;
            Timezone = deviceEntity.Timezone;
            Link = deviceEntity.Link;
            ReceivedDate = deviceEntity.ReceivedDate;
            Status = deviceEntity.Status;
            Severity = deviceEntity.Severity;
            Training = deviceEntity.Training;
            AgentName = agentName;
            RegionName = regionName;
            // Keeps only the code from each alert row. A null collection gives null rather than an
            // empty array.
            AlertCodes = deviceEntity.AlertCodes?.Select(c => c.AlertCode).ToArray();
        }

        /// <summary>
        /// Convert to Device Entity
        /// </summary>
        /// <returns></returns>
        public DeviceBaseEntity ToDeviceBaseEntity()
        {
            // The names, alert codes and the AlertCodes property do not go back into the stored
            // record. Alert rows have to be saved some other way.
            return new DeviceBaseEntity()
            {
                RegionId = RegionId,
                AgentId = AgentId,
                CreationDate = CreationDate,
                DeviceId = DeviceId,
                DeviceName = DeviceName,
                DeviceType = DeviceType,
                GeoLocation = GeoLocation,
                Latitude = Latitude,
                Longitude = Longitude,
                Hint = Hint,
                Hostname = Hostname,
                IPv4Address = IPv4Address,
                SubnetMask = SubnetMask,
                GatewayAddress = GatewayAddress,
                IPv6Address = IPv6Address,
                LocalIndex = LocalIndex,
                Location = Location,
                Manufacturer = Manufacturer,
                Note = Note,
                Organization = Organization,
                PhysicalAddress = PhysicalAddress,
                ProductName = ProductName,
                SerialNumber = SerialNumber,
                State = State,
                Timezone = Timezone,
                Link = Link,
                ReceivedDate = ReceivedDate,
                Status = Status,
                Severity = Severity,
                Training = Training,
            };
        }

        /// <summary>
        /// Convert to device base 
        /// </summary>
        /// <returns></returns>
        public DeviceBaseWithAgentName ToDeviceBaseWithAgentName()
        {
            var device = new DeviceBaseWithAgentName();
            device.RegionId = RegionId;
            device.AgentId = AgentId;
            device.CreationDate = CreationDate;
            device.DeviceId = DeviceId;
            device.DeviceName = DeviceName;
            device.DeviceType = DeviceType;
            // An empty or null string gives no location. Anything else must be JSON that the
            // GeoCoordinateConverter can read, or deserialization throws.
            device.GeoLocation = String.IsNullOrEmpty(GeoLocation) ?
                                 null : JsonConvert.DeserializeObject<GeoCoordinate>(GeoLocation, new GeoCoordinateConverter());
            device.Hint = Hint;
            device.Hostname = Hostname;
            // A stored zero means no address, so it comes out as null rather than as the all-zero
            // address. The same rule covers the mask and the gateway below.
            device.IPv4Address =IPv4Address == 0 ? null : NetUtils.LongToIPv4Address(IPv4Address);
            device.SubnetMask = SubnetMask == 0 ? null : NetUtils.LongToIPv4Address(SubnetMask);
            device.GatewayAddress = GatewayAddress == 0 ? null : NetUtils.LongToIPv4Address(GatewayAddress);
            // A blank value gives null. Any other text must be a valid IP address, or Parse throws
            // a FormatException.
            device.IPv6Address = String.IsNullOrWhiteSpace(IPv6Address) ? null : IPAddress.Parse(IPv6Address);
            device.LocalIndex = LocalIndex;
            device.Location = Location;
            device.Manufacturer = Manufacturer;
            device.Note = Note;
            device.Organization = Organization;
            // A blank value gives null. Any other text must be in a form PhysicalAddress.Parse
            // accepts, or it throws.
            device.PhysicalAddress = String.IsNullOrWhiteSpace(PhysicalAddress) ?
                                     null : System.Net.NetworkInformation.PhysicalAddress.Parse(PhysicalAddress);
            device.ProductName = ProductName;
            device.SerialNumber = SerialNumber;
            // The int is cast straight to the enum, so an undefined value passes through
            // unchecked. The same holds for Status, Severity and Training.
            device.State = (DeviceState)State;
            // Timezone must be a system time zone id. A null id throws ArgumentNullException and
            // an unknown id throws TimeZoneNotFoundException, so a blank value fails here.
            device.Timezone = TimeZoneInfo.FindSystemTimeZoneById(Timezone);
            device.Link = Link;
            device.ReceivedDate = ReceivedDate;
            device.Status = (DevStatus)Status;
            device.Severity = (DeviceStatusDTO.SeverityLevel)Severity;
            device.Training = (DeviceStatusDTO.TrainingLevel)Training;
            device.AgentName = AgentName;
            device.RegionName = RegionName;
            // The array is shared, not copied, so a change made through either object shows in the
            // other. A null array overwrites the empty-array default.
            device.AlertCodes = AlertCodes;
            return device;
        }
    }
}
