using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Selnevel.BRIDEMEX.MC.Manager.Notice.Model
{
    /// <summary>
    /// Notification rule: when the category's Conditions (JSON) are met, the Sender sends Subject and
    /// Message to the Destination (JSON of the sender's destination).
    /// </summary>
    public class NotificationRule
    {
        [JsonProperty("notificationId")]
        public Guid NotificationId { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("conditions")]
        public string Conditions { get; set; }

        [JsonProperty("sender")]
        public string Sender { get; set; }

        [JsonProperty("destination")]
        public string Destination { get; set; }

        [JsonProperty("priority")]
        [JsonConverter(typeof(StringEnumConverter))]
        public System.Net.Mail.MailPriority Priority { get; set; }

        [JsonProperty("subject")]
        public string Subject { get; set; }

        [JsonProperty("language")]
        public string Language { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("options")]
        public string Options { get; set; }
    }
}
