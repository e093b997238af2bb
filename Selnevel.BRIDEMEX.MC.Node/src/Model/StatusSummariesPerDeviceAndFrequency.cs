using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    /// <summary>
    /// Per-device status summary for one frequency; each value counts minutes spent at that
    /// severity level.
    /// </summary>
    public class StatusSummariesPerDeviceAndFrequency : SummariesPerDeviceAndFrequencyBase
    {
        public StatusSummariesPerDeviceAndFrequency() : base()
        {

        }
        /// <summary>
        /// Lets a summary be seeded from a device so the base class fills the identifying fields.
        /// </summary>
        public StatusSummariesPerDeviceAndFrequency(Model.DeviceBase device) : base(device)
        {
        }

        /// <summary>
        ///     Gets or sets the LevelCriticalMinutes.
        /// </summary>
        /// <value>The LevelCriticalMinutes.</value>
        [JsonProperty(PropertyName = "levelCriticalMinutes")]
        public int LevelCriticalMinutes { get; set; }

        /// <summary>
        ///     Gets or sets the LevelErrorMinutes.
        /// </summary>
        /// <value>The LevelErrorMinutes.</value>
        [JsonProperty(PropertyName = "levelErrorMinutes")]
        public int LevelErrorMinutes { get; set; }

        /// <summary>
        ///     Gets or sets the LevelWarningMinutes.
        /// </summary>
        /// <value>The LevelWarningMinutes.</value>
        [JsonProperty(PropertyName = "levelWarningMinutes")]
        public int LevelWarningMinutes { get; set; }

    }
}
