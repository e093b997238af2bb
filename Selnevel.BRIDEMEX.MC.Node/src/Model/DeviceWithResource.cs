using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    /// <summary>
    ///     Class DeviceWithResource.
    /// </summary>
    public class DeviceWithResource
    {
        /// <summary>
        ///     Gets or sets the device base.
        /// </summary>
        /// <value>The device base.</value>
        [JsonProperty("deviceBase")]
        public DeviceBase DeviceBase { get; set; }

        /// <summary>
        ///     Gets or sets the device resource.
        /// </summary>
        /// <value>The device resource.</value>
        [JsonProperty("deviceResource")]
        public DeviceResource DeviceResource { get; set; }
    }
}
