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
		/// <summary>
		/// The test's SMTP peer on loopback: answers one session and returns what the client sent.
		/// </summary>
		internal static Task<string> SmtpSink(TcpListener listener)
		{
			return Task.Run(() =>
			{
				var log = new StringBuilder();
				using (var client = listener.AcceptTcpClient())
				using (var stream = client.GetStream())
				using (var reader = new StreamReader(stream, Encoding.ASCII))
				using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
				{
					writer.WriteLine("220 localhost SMTP sink");
					string line;
					var data = false;
					while ((line = reader.ReadLine()) != null)
					{
						log.AppendLine(line);
						if (data)
						{
							if (line == ".") { data = false; writer.WriteLine("250 queued"); }
							continue;
						}
						var verb = line.Split(' ')[0].ToUpperInvariant();
						if (verb == "DATA") { data = true; writer.WriteLine("354 go ahead"); }
						else if (verb == "QUIT") { writer.WriteLine("221 bye"); break; }
						else writer.WriteLine("250 OK");
					}
				}
				listener.Stop();
				return log.ToString();
			});
		}

		[Fact]
		public void QueuedMailIsSentThroughSmtp()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var sink = SmtpSink(listener);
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
