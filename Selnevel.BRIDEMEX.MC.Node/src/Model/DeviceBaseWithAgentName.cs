/*
 * Extends the base device model with the owning agent and region names, alert codes and alert
 * descriptions, which are serialized as "agentName", "regionName" and "alerts". AlertCodes has no
 * JsonProperty attribute, so it keeps its default JSON name. All four default to empty rather than
 * null, so a freshly built instance yields empty values.
 * DeviceBaseEntityWithAgentName.ToDeviceBaseWithAgentName fills the names and alert codes from
 * stored values but never sets Alerts. ToDeviceBase turns the result back into a plain DeviceBase.
 */
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    /// <summary>
    /// device otherwise known as MN
    /// device with Agent information
    /// </summary>
    public class DeviceBaseWithAgentName : DeviceBase
    {
        /// <summary>
        /// Device agent name
        /// </summary>
        [JsonProperty(PropertyName = "agentName")]
        public string AgentName { get; set; } = string.Empty;

        /// <summary>
        /// Reagion Name
        /// </summary>
        [JsonProperty(PropertyName = "regionName")]
        public string RegionName { get; set; } = string.Empty;

        /// <summary>
        /// Alert codes
        /// </summary>
        public Int32[] AlertCodes { get; set; } = Array.Empty<int>();

        /// <summary>
        /// Alert descriptions
        /// </summary>
        [JsonProperty(PropertyName = "alerts")]
        public string[] Alerts { get; set; } = Array.Empty<string>();

        /// <summary>
        /// Empty constructor
        /// </summary>
        public DeviceBaseWithAgentName()
        {
        }

        /// <summary>
        /// Convert to device base 
        /// </summary>
        /// <returns></returns>
        public DeviceBase ToDeviceBase()
        {
            // Copies each inherited member by plain assignment and leaves out AgentName,
            // RegionName, AlertCodes and Alerts. Values of reference type end up shared with this
            // instance rather than cloned. A member added to DeviceBase must also be listed here,
            // or the copy silently drops it.
            return new DeviceBase()
            {
                AgentId = this.AgentId,
                RegionId = this.RegionId,
                CreationDate = this.CreationDate,
                DeviceId = this.DeviceId,
                DeviceName = this.DeviceName,
                DeviceType = this.DeviceType,
                GeoLocation = this.GeoLocation,
                Hint = this.Hint,
                Hostname = this.Hostname,
                IPv4Address = this.IPv4Address,
                SubnetMask = this.SubnetMask,
                GatewayAddress = this.GatewayAddress,
                IPv6Address = this.IPv6Address,
                LocalIndex = this.LocalIndex,
                Location = this.Location,
                Manufacturer = this.Manufacturer,
                Note = this.Note,
                Organization = this.Organization,
                PhysicalAddress = this.PhysicalAddress,
                ProductName = this.ProductName,
                SerialNumber = this.SerialNumber,
                State = this.State,
                Timezone = this.Timezone,
                Link = this.Link,
                ReceivedDate = this.ReceivedDate,
                Status = this.Status,
                Severity = this.Severity,
                Training = this.Training,
            };
        }
    }
}
