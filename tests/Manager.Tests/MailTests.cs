using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Manager.Mail;
using Selnevel.BRIDEMEX.MC.Manager.Mail.Model;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Manager.Tests
{
	public class MailTests
	{
		[Fact]
		public void QueuedMailIsSentThroughSmtp()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var sink = global::Tests.Shared.SmtpSink.Answer(listener);
			using (var config = new LocalConfigProvider())
			{
				config.SetConfigJ(MailSender.DefaultOwner, MailSender.DefaultKey, new MailSettings
				{
					Server = "127.0.0.1",
					Port = ((IPEndPoint)listener.LocalEndpoint).Port,
					FromAddress = "mc@example.com"
				});
			}

			using (var queue = new MailNotificationProvider())
			{
				queue.AddMailNotification(new MailNotification
				{
					To = new List<string> { "ops@example.com" },
					Cc = new List<string>(),
					AttachmentFolders = new List<string>(),
					Subject = "Toner low",
					Body = "Replace the toner.",
					Tag = "Default_Tag",
					Category = "Test",
					Priority = MailPriority.High
				});
				var mail = queue.DeQueue();
				Assert.Null(queue.DeQueue());
				using (var sender = new MailSender())
				{
					Assert.True(sender.Send(mail.To, mail.Cc, mail.Subject, mail.Body, null, mail.Priority));
				}
			}

			Assert.True(sink.Wait(10000));
			Assert.Contains("RCPT TO:<ops@example.com>", sink.Result);
			Assert.Contains("X-MSMail-Priority: High", sink.Result);
			Assert.Contains("Subject: Toner low", sink.Result);
			Assert.Contains(System.Convert.ToBase64String(Encoding.UTF8.GetBytes("Replace the toner.")), sink.Result);
		}
	}
}
