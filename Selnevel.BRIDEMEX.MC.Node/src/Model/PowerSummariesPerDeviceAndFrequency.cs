using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    /// <summary>
    /// Per-device power summary for one frequency, counting minutes with no response and minutes
    /// powered off.
    /// </summary>
    public class PowerSummariesPerDeviceAndFrequency : SummariesPerDeviceAndFrequencyBase
    {
        public PowerSummariesPerDeviceAndFrequency() : base()
        {

        }
        /// <summary>
        /// Seeds the summary from a device so the base class fills the identifying fields.
        /// </summary>
        public PowerSummariesPerDeviceAndFrequency(Model.DeviceBase device) : base(device)
        {
        }

        /// <summary>
        ///     Gets or sets the PowerNoResponseMinutes.
        /// </summary>
        /// <value>The PowerNoResponseMinutes.</value>
        [JsonProperty(PropertyName = "powerNoResponseMinutes")]
        public int PowerNoResponseMinutes { get; set; }

        /// <summary>
        ///     Gets or sets the PowerOffMinutes.
        /// </summary>
        /// <value>The PowerOffMinutes.</value>
        [JsonProperty(PropertyName = "powerOffMinutes")]
        public int PowerOffMinutes { get; set; }

    }
}
