/*
 * Holds the device-group view settings, flat view on or off plus the level separator, as a
 * JSON-serializable pair.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    public class DeviceGroupSettings
    {
        public DeviceGroupSettings() { }

        [JsonProperty("isFlatView")]
        public bool IsFlatView { get; set; }

        [JsonProperty("separator")]
        public string Separator { get; set; }
    }
}
