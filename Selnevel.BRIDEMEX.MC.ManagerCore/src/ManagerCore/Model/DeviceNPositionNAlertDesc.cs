/*
 * Extends a device-and-position pair with popup text for that device.
 */
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Model
{
    public class DeviceNPositionNAlertDesc
    {

        /// <summary>
        /// Copies the Device and Position references from device, which must not be null, and
        /// stores popup as given.
        /// </summary>
        public DeviceNPositionNAlertDesc(DeviceNPosition device, string popup)
        {
            Device = device.Device;
            Position = device.Position;
            Popup = popup;
        }

        [JsonProperty(PropertyName = "device")]
        public DeviceBase Device { get; set; }

        [JsonProperty(PropertyName = "position")]
        public Position Position { get; set; }

        [JsonProperty(PropertyName = "popup")]
        public string Popup { get; set; }
    }
}
