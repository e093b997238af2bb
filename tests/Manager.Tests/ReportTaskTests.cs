using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Manager.Mail;
using Selnevel.BRIDEMEX.MC.Manager.Mail.Model;
using Selnevel.BRIDEMEX.MC.Manager.Notice.Destination;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Selnevel.BRIDEMEX.MC.Tasks.Report;
using Selnevel.BRIDEMEX.MC.Tasks.Report.AuditLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using TaskStatus = Selnevel.BRIDEMEX.MC.DTO.MA.SubtaskInstanceDTO.TaskStatus;

namespace Manager.Tests
{
	public class ReportTaskTests
	{
		[Fact]
		public void ReportTaskMailsItsCsvFileAndBuildsXlsx()
		{
			var userId = Guid.NewGuid();
			using (var node = new NodeProvider())
				node.AddAudit("127.0.0.1", userId, "auditor", "Device", "Delete", "removed printer 7", new List<string>());
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var sink = global::Tests.Shared.SmtpSink.Answer(listener);
			using (var config = new LocalConfigProvider())
				config.SetConfigJ(MailSender.DefaultOwner, MailSender.DefaultKey, new MailSettings {
					Server = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port, FromAddress = "mc@example.com" });
			var settings = JsonConvert.SerializeObject(new SettingsDto { Category = Guid.Empty.ToString() });
			var task = new ScheduledTask { OwnerClass = "Report", Name = "audit report", AnyRegion = true, Contents = JsonConvert.SerializeObject(new ReportTaskDto {
				OwnerClass = "AuditLog", Format = "Csv", Subject = "Audit report", Settings = settings,
				MailDestination = JsonConvert.SerializeObject(new MailDestination { Tos = new[] { "ops@example.com" }, Ccs = new string[0], LanguageName = "en" }) }) };

			new ReportTaskRunner().GoAsync(task);

			Assert.True(sink.Wait(20000));
			var csv = global::Tests.Shared.SmtpSink.Attachment(sink.Result, "Report_AuditLog.csv");
			Assert.StartsWith("\uFEFFUser name,User ID,Client,Category,Description,Date\n", csv.Replace("\r", ""));
			Assert.Contains($"\nauditor,{userId},127.0.0.1,Device,removed printer 7,", csv.Replace("\r", ""));
			TaskInstance instance = null;
			for (var i = 0; i < 50 && instance?.Status != TaskStatus.COMPLETED; i++, Thread.Sleep(100))
				using (var provider = new TaskControlProvider())
					instance = provider.GetTaskInstances("Report").Single(t => t.TaskId == task.TaskId);
			Assert.Equal(TaskStatus.COMPLETED, instance.Status);

			using (var xlsx = new AuditLogReportTaskReport().CreateReport(settings, new CommonSettings { Format = "Xlsx", Language = "en", AnyRegion = true }))
				Assert.Equal("PK", Encoding.ASCII.GetString(xlsx.ToArray(), 0, 2));
		}
	}
}
