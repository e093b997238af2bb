/*
 * The JSON payload that a webhook notification carries. Priority is written as its enum name, for
 * example "High", through StringEnumConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Net.Mail;

namespace Selnevel.BRIDEMEX.MC.Manager.WebHook
{
	public class WebhookMessage
	{
		[JsonProperty(PropertyName = "subject")]
		public string Subject { get; set; }

		[JsonProperty(PropertyName = "priority")]
		[JsonConverter(typeof(StringEnumConverter))]
		public MailPriority Priority { get; set; }

		[JsonProperty(PropertyName = "message")]
		public string Message { get; set; }
	}
}
