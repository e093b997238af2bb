using Selnevel.BRIDEMEX.MC.Manager.Notice;
using Selnevel.BRIDEMEX.MC.Manager.Notice.Model;
using System;
using System.Linq;
using System.Net.Mail;
using Xunit;

namespace Manager.Tests
{
	public class NotificationRuleTests
	{
		[Fact]
		public void RulesAreStoredDuplicatedAndSentThroughTheirSender()
		{
			var updates = 0;
			Action observer = () => updates++;
			NotificationRuleProvider.Subscribe("TestStatus", observer);
			using (var sink = new WebhookSink("RuleEvent", null))
			using (var provider = new NotificationRuleProvider())
			{
				var rule = provider.SetNotification(new NotificationRule
				{
					NotificationId = Guid.NewGuid(), Category = "TestStatus", Name = "Jam", Conditions = "{}",
					Sender = "Webhook", Destination = "RuleEvent", Priority = MailPriority.High,
					Subject = "Paper jam at {0}", Message = "Clear it", Language = "en"
				});
				Assert.Equal("Jam - copy", provider.DuplicateNotification(rule.NotificationId, " - copy", " ({0})").Name);
				Assert.Equal("Jam - copy (2)", provider.DuplicateNotification(rule.NotificationId, " - copy", " ({0})").Name);
				Assert.Equal(3, updates);

				provider.GetNotifications("TestStatus").Single(r => r.Name == "Jam")
					.Send((s, l) => string.Format(s, "Printer1"), (m, l) => m + " (" + l + ")");
				var (ev, _, body) = sink.Receive();
				Assert.Equal("RuleEvent", ev);
				Assert.Contains("\"subject\":\"Paper jam at Printer1\"", body);
				Assert.Contains("\"priority\":\"High\"", body);
				Assert.Contains("\"message\":\"Clear it (en)\"", body);

				provider.DeleteNotification(rule.NotificationId);
				Assert.Equal(2, provider.GetNotificationsOfSender("Webhook").Count(r => r.Category == "TestStatus"));
			}
			NotificationRuleProvider.UnSubscribe("TestStatus", observer);
		}
	}
}
