/*
 * Holds a notification that the server sends to an agent, with camel-case JSON keys, and turns it
 * into an AgentNotificationDTO. Each new instance gets a fresh random NotificationId and a UTC
 * creation time.
 */
using System;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Selnevel.BRIDEMEX.MC.TaskControl.Model
{
    /// <summary>
    /// an internal notification that sent from server to agent
    /// </summary>
    public class AgentNotification
    {
        [JsonProperty("notificationId")]
        public Guid NotificationId { get; set; } = Guid.NewGuid();

        [JsonProperty("agentId")]
        public Guid AgentId { get; set; }

        [JsonProperty("observerClass")]
        public string ObserverClass { get; set; }

        [JsonProperty("operation")]
        public string Operation { get; set; }

        [JsonProperty("arguments")]
        public string[] Arguments { get; set; }

        [JsonConverter(typeof(IsoDateTimeConverter))]
        [JsonProperty("createdDate")]
        public DateTime CreatedDate { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// The DTO gets every field except CreatedDate, so anyone who reads the DTO cannot tell
        /// when the notification was made.
        /// </summary>
        public AgentNotificationDTO ToDto()
        {
            return new AgentNotificationDTO
            {
                NotificationId = NotificationId,
                AgentId = AgentId,
                ObserverClass = ObserverClass,
                Operation = Operation,
                Arguments = Arguments
            };
        }
    }
}
