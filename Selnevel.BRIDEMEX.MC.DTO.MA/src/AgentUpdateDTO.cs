using System;
using System.Net;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.DTO.MA
{
    /// <summary>
    /// What an Agent posts to the Manager when it activates.
    /// </summary>
    public class AgentUpdateDTO
    {
        [JsonProperty(PropertyName = "agentId")]
        public Guid AgentId { get; set; }

        [JsonProperty(PropertyName = "key")]
        public byte[] Key { get; set; }

        [JsonProperty(PropertyName = "ipAddress"), JsonConverter(typeof(IPAddressConverter))]
        public IPAddress IPAddress { get; set; }

        [JsonProperty(PropertyName = "timezone"), JsonConverter(typeof(TimeZoneConverter))]
        public TimeZoneInfo Timezone { get; set; }

        [JsonProperty(PropertyName = "httpsPort")]
        public int HttpsPort { get; set; }

        [JsonProperty(PropertyName = "httpPort")]
        public int HttpPort { get; set; }
    }
}
