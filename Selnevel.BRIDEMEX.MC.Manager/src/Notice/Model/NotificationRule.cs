using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.Manager.Notice.NotificationSender;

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

        /// <summary>Senders by name: "Email" for EmailSender, "Webhook" for WebhookSender.</summary>
        private static readonly NamedInstanceFactory<Sender> s_senders = new NamedInstanceFactory<Sender>(NotificationSender.Sender.NotificationSenderPostfix);

        /// <summary>
        /// Sends this rule's notification through its Sender. The subject and message are made from the
        /// rule's Subject and Message templates and its Language. An unknown sender throws KeyNotFoundException.
        /// </summary>
        public void Send(Func<string, string, string> i_subject, Func<string, string, string> i_message)
        {
            s_senders.Create(Sender)
                .WithDestination(Destination)
                .WithCategory(Category)
                .WithPriority(Priority)
                .Send(i_subject(Subject, Language), i_message(Message, Language));
        }
    }
}
