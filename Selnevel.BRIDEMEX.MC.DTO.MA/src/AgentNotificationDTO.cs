using System;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.DTO.MA
{
    /// <summary>
    /// A call the Manager asks an Agent to make: ObserverClass.Operation(Arguments), each argument
    /// a JSON text.
    /// </summary>
    public class AgentNotificationDTO
    {
        [JsonProperty(PropertyName = "notificationId")]
        public Guid NotificationId { get; set; }

        [JsonProperty(PropertyName = "agentId")]
        public Guid AgentId { get; set; }

        [JsonProperty(PropertyName = "observerClass")]
        public string ObserverClass { get; set; }

        [JsonProperty(PropertyName = "operation")]
        public string Operation { get; set; }

        [JsonProperty(PropertyName = "arguments")]
        public string[] Arguments { get; set; }
    }
}
