/*
 * Notification sender that delivers through webhooks instead of mail. The destination string is
 * used as the event name, the category is ignored, and Send puts a JSON payload on the shared
 * SendWebhookService queue without waiting for delivery.
 */
using Selnevel.BRIDEMEX.MC.Manager.Notice.NotificationSender;
using Selnevel.BRIDEMEX.MC.Manager.WebHook.Model;
using Newtonsoft.Json;
using System.Net.Mail;

namespace Selnevel.BRIDEMEX.MC.Manager.WebHook
{
	public class WebhookSender : Sender
	{
		private string m_event;
		private MailPriority m_priority;

		public override void Send(string subject, string message)
		{
			SendWebhookService.Instance.Enqueue(new WebHookMessage()
			{
				Event = m_event,
				Content = JsonConvert.SerializeObject(new WebhookMessage()
				{
					Subject = subject,
					Priority = m_priority,
					Message = message
				})
			});
		}

		public override Sender WithCategory(string category) { return this; }

		public override Sender WithDestination(string json)
		{
			// The value is kept unchanged as the event name that chooses the target URLs.
			m_event = json;

			return this; 
		}

		public override Sender WithPriority(MailPriority priority)
		{
			m_priority = priority;

			return this;
		}
	}
}
