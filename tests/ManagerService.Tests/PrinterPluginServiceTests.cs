using System;
using System.Net;
using System.Net.Http;
using Xunit;

namespace ManagerService.Tests
{
	public class PrinterPluginServiceTests : IClassFixture<ManagerFixture>
	{
		readonly ManagerFixture m_manager;

		public PrinterPluginServiceTests(ManagerFixture i_manager)
		{
			m_manager = i_manager;
		}

		/// <summary>The first administrator is region-restricted, so the rule names a group (one no longer there: open to every user).</summary>
		[Fact]
		public void PrinterNotificationRuleIsSavedListedAndDeletedThroughThePrintersApi()
		{
			var rule = m_manager.Json(HttpMethod.Post, "api/v1/plugin/printers/notificationrules", new
			{
				category = "PrinterStatusMonitor", name = "toner low", sender = "Webhook", destination = "TonerLow", subject = "", message = "", language = "en", priority = "Normal",
				groupIds = new[] { Guid.NewGuid() }, options = new { includeIp = true },
				uiConditions = new[] { new { @event = new { type = "Occured" }, filters = new[] { new { name = "TonerLevel", operation = "LessThanOrEqual", values = new[] { "10" } } } } }
			});
			var id = (string)rule["notificationId"];
			Assert.Equal("TonerLevel", (string)m_manager.Json(HttpMethod.Get, "api/v1/plugin/printers/notificationrules/rule/" + id)["uiConditions"][0]["filters"][0]["name"]);
			Assert.Contains(m_manager.Json(HttpMethod.Get, "api/v1/plugin/printers/notificationrules/PrinterStatusMonitor"), r => (string)r["notificationId"] == id);

			m_manager.Json(HttpMethod.Delete, "api/v1/plugin/printers/notificationrules/" + id);
			Assert.Equal(HttpStatusCode.NotFound, m_manager.Send(HttpMethod.Get, "api/v1/plugin/printers/notificationrules/rule/" + id, i_cookie: m_manager.Cookie).StatusCode);
		}
	}
}
