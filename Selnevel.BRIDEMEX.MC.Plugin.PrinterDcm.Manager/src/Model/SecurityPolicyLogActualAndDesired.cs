/*
 * JSON shape that pairs an actual and a desired security-policy snapshot for one date with their
 * counts; DesiredCount is nullable, so it can be absent when there is no desired side.
 */
using System;

using Newtonsoft.Json;

using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model
{
    public class SecurityPolicyLogActualAndDesired
    {
        [JsonProperty(PropertyName = "date")]
        public DateTime Date { get; set; }

        [JsonProperty(PropertyName = "count")]
        public long Count { get; set; }

        [JsonProperty(PropertyName = "desiredCount")]
        public long? DesiredCount { get; set; }

        [JsonProperty(PropertyName = "actualLog")]
        public SecurityPolicyBase ActualLog { get; set; }

        [JsonProperty(PropertyName = "desiredLog")]
        public SecurityPolicyBase DesiredLog { get; set; }
    }
}
