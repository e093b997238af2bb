/*
 * Pairs a device with its position, serialized as device and position.
 */
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Model
{
    public class DeviceNPosition
    {
        [JsonProperty(PropertyName = "device")]
        public DeviceBase Device { get; set; }

        [JsonProperty(PropertyName = "position")]
        public Position Position { get; set; }
    }
}
