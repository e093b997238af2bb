/*
 * Pairs a device status, serialized as its enum name, with a number of seconds.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    public class DeviceStatusDigest
    {
        public DeviceStatusDigest()
        {
        }

        [JsonProperty("deviceStatus")]
        [JsonConverter(typeof(StringEnumConverter))]
        public DTO.MA.DevStatus DeviceStatus { get; set; }

        [JsonProperty("seconds")]
        public long Seconds { get; set; }
    }
}
