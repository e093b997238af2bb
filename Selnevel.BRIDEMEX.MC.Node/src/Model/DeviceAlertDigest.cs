using Selnevel.BRIDEMEX.MC.DTO.MA;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    /// <summary>
    /// Time in seconds spent in one severity and training pair.
    /// </summary>
    public class DeviceAlertDigest
    {
        [JsonProperty("severity")]
        public DeviceStatusDTO.SeverityLevel Severity { get; set; }

        [JsonProperty("training")]
        public DeviceStatusDTO.TrainingLevel Training { get; set; }

        [JsonProperty("seconds")]
        public long Seconds { get; set; }
    }
}
