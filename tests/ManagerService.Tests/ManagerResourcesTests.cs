using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ManagerService.Tests
{
	/// <summary>The Manager with a 5 s SchedulerInterval, so its built-in tasks run soon after the start.</summary>
	public sealed class SchedulingManagerFixture : IDisposable
	{
		public readonly ManagerFixture Manager = new ManagerFixture(c => c.Replace("key=\"SchedulerInterval\" value=\"-1\"", "key=\"SchedulerInterval\" value=\"5\""));

		public void Dispose() => Manager.Dispose();
	}

	/// <summary>The resources the Manager ships (dashboards, tasks, webhooks, plugins, the usage log, the texts), through the running Manager.</summary>
	public class ManagerResourcesTests : IClassFixture<SchedulingManagerFixture>
	{
		readonly ManagerFixture m_manager;
		readonly string m_userId;

		public ManagerResourcesTests(SchedulingManagerFixture i_fixture)
		{
			m_manager = i_fixture.Manager;
			// The first admin starts with no region; given any region, as on the accounts page.
			var me = m_manager.Json(HttpMethod.Get, "api/v1/accounts/me");
			me["anyRegion"] = true;
			m_manager.Json(HttpMethod.Post, "api/v1/accounts/" + me["userId"], me);
			m_userId = (string)me["userId"];
		}

		JToken English(HttpMethod i_method, string i_path, object i_body = null)
		{
			var response = m_manager.Send(i_method, i_path, i_body, m_manager.Cookie, r => r.Headers.Add("Accept-Language", "en"));
			Assert.Equal(HttpStatusCode.OK, response.StatusCode);
			return JToken.Parse(response.Content.ReadAsStringAsync().Result);
		}

		[Fact]
		public void ShippedPanelsTasksTriggersAndPluginsAreListedAndAnAddedPanelShowsForItsUser()
		{
			var kinds = m_manager.Json(HttpMethod.Get, "api/v1/dashboards/kinds").Select(k => (string)k["dataClassNamePrefix"]).ToList();
			Assert.Contains("DeviceInfoPanel", kinds);
			Assert.Contains("PrintCounterTop10Panel", kinds);
			Assert.Contains("DscMonitorPanel", kinds);
			Assert.Contains(m_manager.Json(HttpMethod.Get, "api/v1/dashboards/panelmenu"), m => (string)m["name"] == "delete");
			Assert.Equal("ServiceCall", (string)m_manager.Json(HttpMethod.Get, "api/v1/dashboards/settings/PrintServiceLevelWorst10Panel")["errorType"]);

			var panel = m_manager.Json(HttpMethod.Post, "api/v1/dashboards/user/create", new { userId = m_userId, panelName = "devices", title = "Devices", settings = "{}", dataClassNamePrefix = "DeviceInfoPanel" });
			Assert.Contains(m_manager.Json(HttpMethod.Get, "api/v1/dashboards/user/" + m_userId), p => (string)p["panelId"] == (string)panel["panelId"]);
			// An ordinary user lists their own panels, not another user's.
			var user = (string)m_manager.Json(HttpMethod.Post, "api/v1/accounts", new { username = "viewer", password = ManagerFixture.Password, roles = new[] { "User" } })["userId"];
			var cookie = m_manager.SignIn(ManagerFixture.Password, "viewer");
			Assert.Equal(HttpStatusCode.OK, m_manager.Send(HttpMethod.Get, "api/v1/dashboards/user/" + user, null, cookie).StatusCode);
			Assert.Equal(HttpStatusCode.Forbidden, m_manager.Send(HttpMethod.Get, "api/v1/dashboards/user/" + m_userId, null, cookie).StatusCode);
			// and deletes their own panel, not another user's.
			var own = JToken.Parse(m_manager.Send(HttpMethod.Post, "api/v1/dashboards/user/create", new { userId = user, panelName = "devices", title = "Mine", settings = "{}", dataClassNamePrefix = "DeviceInfoPanel" }, cookie).Content.ReadAsStringAsync().Result);
			Assert.Equal(HttpStatusCode.OK, m_manager.Send(HttpMethod.Delete, "api/v1/dashboards/user/delete/" + own["panelId"], null, cookie).StatusCode);
			Assert.Equal(HttpStatusCode.Forbidden, m_manager.Send(HttpMethod.Delete, "api/v1/dashboards/user/delete/" + panel["panelId"], null, cookie).StatusCode);
			Assert.Contains(m_manager.Json(HttpMethod.Get, "api/v1/dashboards/user/" + m_userId), p => (string)p["panelId"] == (string)panel["panelId"]);

			var editables = English(HttpMethod.Get, "api/v1/tasks/editables/Instantiable");
			Assert.Equal("Printer discovery", (string)editables.Single(t => (string)t["ownerClass"] == "PrinterDiscovery")["title"]);
			Assert.True((bool)editables.Single(t => (string)t["ownerClass"] == "FirmwareUpdate")["batchable"]);
			Assert.Equal(new[] { "Application", "AuditLog", "Counter", "Device", "Firmware", "FirmwareUpdate", "Status", "Supply" },
				m_manager.Json(HttpMethod.Get, "api/v1/tasks/reports").Select(r => (string)r["ownerClass"]).OrderBy(n => n));
			var triggers = English(HttpMethod.Get, "api/v1/webhook/triggers");
			Assert.Equal("Audit log", (string)triggers.Single(t => (string)t["name"] == "AuditLog")["title"]);
			Assert.Contains(triggers, t => (string)t["name"] == "PrinterAlerts");
			var plugins = English(HttpMethod.Get, "api/v1/plugins");
			Assert.Equal(new[] { "printer", "printer-abm", "printer-dam", "printer-dcm", "printer-dfu" }, plugins.Select(p => (string)p["name"]));
			Assert.Equal("Firmware", (string)plugins.Last()["displayName"]);
		}

		/// <summary>The built-in UsageLogger task (due since its shipped date) runs at the scheduler's first tick and is booked for its next day;
		/// the tasks panel shows it also to a client that sends no Accept-Language.</summary>
		[Fact]
		public void BuiltInUsageTaskWritesItsLogFileAndStandsPlannedInTheTasksPanel()
		{
			var log = Path.Combine(m_manager.Dir, "Log/usage.log");
			for (int i = 0; i < 120 && !(File.Exists(log) && File.ReadAllText(log).Contains("Plugins ")); i++)
				Thread.Sleep(500);
			Assert.Contains("\"printer-dfu\":\"4.1.4\"", File.ReadAllText(log));

			var planned = JArray.Parse((string)English(HttpMethod.Post, "api/v1/dashboards/dashboard/data", new { dataClassNamePrefix = "TasksPanel", settings = "{}" }));
			Assert.Equal("Waiting", (string)planned.Single(t => (string)t["ownerClass"] == "UsageLogger")["status"]);
			var noLanguage = JArray.Parse((string)m_manager.Json(HttpMethod.Post, "api/v1/dashboards/dashboard/data", new { dataClassNamePrefix = "TasksPanel", settings = "{}" }));
			Assert.Contains(noLanguage, t => (string)t["ownerClass"] == "UsageLogger");
		}

		/// <summary>The CSV a report task of the kind i_kind mails with i_settings (its settings as a user gives them).</summary>
		string MailedReport(string i_kind, string i_settings)
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var sink = global::Tests.Shared.SmtpSink.Answer(listener);
			m_manager.Json(HttpMethod.Post, "api/v1/localconfigs/base/$mail$$", JsonConvert.SerializeObject(new { server = "127.0.0.1", port = ((IPEndPoint)listener.LocalEndpoint).Port, fromAddress = "mc@example.com" }));
			// The stored contents lose every backslash (ScheduledTaskEntity), so the JSON inside them is written with single quotes.
			var destination = "{'tos':['ops@example.com'],'ccs':[],'languageName':'en'}";
			m_manager.Json(HttpMethod.Post, "api/v1/tasks/scheduled", new
			{
				ownerClass = "Report", name = i_kind + " report", target = "Manager", useTargetTZ = false, anyRegion = true,
				contents = JsonConvert.SerializeObject(new { ownerClass = i_kind, format = "Csv", subject = i_kind, settings = i_settings, destination }),
				schedule = new { startDate = DateTime.UtcNow.ToString("s"), timezone = "UTC" },
			});

			Assert.True(sink.Wait(60000));
			return global::Tests.Shared.SmtpSink.Attachment(sink.Result, $"Report_{i_kind}.csv");
		}

		/// <summary>The audit log report, mailed by its task, holds the audits' texts (a refused sign-in, the task's creation).</summary>
		[Fact]
		public void MailedAuditLogReportShowsTextsNotKeys()
		{
			m_manager.Send(HttpMethod.Post, "api/v1/accounts/validate", new { username = "nobody", password = "x", returnUrl = "/" });
			var csv = MailedReport("AuditLog", $"{{'category':'{Guid.Empty}'}}");
			Assert.Contains("Sign-in failed", csv);
			Assert.Contains("Task created", csv);
			Assert.DoesNotContain("signin.component.error.signin", csv);
			Assert.DoesNotContain("audit.task.create", csv);
		}

		/// <summary>The counter report of the printers' life counts is mailed with a column for each printer counter.</summary>
		[Fact]
		public void MailedCounterReportHasThePrintersCounterColumns()
		{
			Assert.Contains(",C00,C01,", MailedReport("Counter", $"{{'devices':'{Guid.Empty}','category':'Printer','type':'LifeCount','options':{{}}}}"));
		}
	}
}
