using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.DTO.MA
{
    /// <summary>
    /// A counter reading posted by the Agent; the Manager's reducer named in Reducer reads Counts.
    /// </summary>
    public class DeviceCounterDto
    {
        [JsonProperty(PropertyName = "atUtc")]
        public DateTime AtUtc { get; set; }

        [JsonProperty(PropertyName = "atLocal")]
        public DateTime AtLocal { get; set; }

        [JsonProperty(PropertyName = "counts")]
        public IDictionary<string, long> Counts { get; set; }

        [JsonProperty(PropertyName = "extraJson")]
        public string ExtraJson { get; set; }

        [JsonProperty(PropertyName = "reducer")]
        public string Reducer { get; set; }
    }
}
