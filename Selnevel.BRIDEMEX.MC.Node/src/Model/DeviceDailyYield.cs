using Newtonsoft.Json;
using System;
using System.Resources;
using Selnevel.BRIDEMEX.MC.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    /// <summary>
    /// One yield gauge reading for a device at one moment.
    /// </summary>
    public class DeviceDailyYield
    {
        /// <summary>
        /// For deserialize
        /// </summary>
        public DeviceDailyYield() { }

        [JsonProperty("deviceId")]
        public Guid DeviceId { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Type of the yield gauge
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Index of the yield gauge (maximum is 16)
        /// </summary>
        [JsonProperty("index")]
        public string Index { get; set; }

        /// <summary>
        /// When the yield gauge was obtained
        /// </summary>
        [JsonProperty("at")]
        public DateTime At { get; set; }

        /// <summary>
        /// Yield in per mille, i.e. 0 is empty, 100 is 10%, 1000 is full.
        /// </summary>
        [JsonProperty("permille")]
        public int PerMille { get; set; }
    }
}
