using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ManagerService.Tests
{
	/// <summary>
	/// The running Manager and Agent with the stand-in printer discovered, and the printer's status
	/// and counter intervals set to their shortest (1 min), as on the settings page: the Agent's
	/// auto-started status monitor and counter reader then read the printer each minute.
	/// </summary>
	public sealed class PrinterStatusFixture : IDisposable
	{
		public readonly ManagerAgentFixture E2E = new ManagerAgentFixture();
		public ManagerFixture Manager => E2E.Manager;
		public readonly string PrinterId;

		public PrinterStatusFixture()
		{
			try
			{
				var me = Manager.Json(HttpMethod.Get, "api/v1/accounts/me");
				me["anyRegion"] = true;
				Manager.Json(HttpMethod.Post, "api/v1/accounts/" + me["userId"], me);
				Manager.Json(HttpMethod.Post, "api/v1/localconfigs/base/commSettings", "{\"timeout\":2,\"retries\":1}");
				Manager.Json(HttpMethod.Post, "api/v1/plugin/printers/discover", "127.0.0.1");
				for (int i = 0; i < 60 && PrinterId == null; i++, Thread.Sleep(1000))
					PrinterId = (string)Devices().FirstOrDefault()?["deviceId"];
				Assert.NotNull(PrinterId);
				Manager.Json(HttpMethod.Post, "api/v1/localconfigs/PrinterStatus/interval", "1");
				Manager.Json(HttpMethod.Post, "api/v1/localconfigs/CounterRead/interval", "-1");
			}
			catch
			{
				E2E.Dispose();
				throw;
			}
		}

		/// <summary>The device list page's table (a page of it, as the page asks: with each row's status popup, its alert descriptions).</summary>
		public JArray Devices() => (JArray)Manager.Json(HttpMethod.Post, "api/v1/tables/DeviceWithAlertDescription/query", new { take = 10 })["data"];

		/// <summary>Waits until i_done holds for the value i_get reads (up to i_seconds).</summary>
		public static T WaitFor<T>(Func<T> i_get, Func<T, bool> i_done, int i_seconds = 240)
		{
			var value = i_get();
			for (int i = 0; i < i_seconds / 5 && !i_done(value); i++, Thread.Sleep(5000))
				value = i_get();
			return value;
		}

		public void Dispose() => E2E.Dispose();
	}

	public class PrinterStatusServiceTests : IClassFixture<PrinterStatusFixture>
	{
		readonly PrinterStatusFixture m_printer;
		ManagerFixture Manager => m_printer.Manager;

		public PrinterStatusServiceTests(PrinterStatusFixture i_printer)
		{
			m_printer = i_printer;
		}

		JToken Printer() => m_printer.Devices().Single(d => (string)d["deviceId"] == m_printer.PrinterId);

		[Fact]
		public void StatusMonitorShowsTheChangedAlertAndPostsTheMatchingRulesWebhook()
		{
			var url = $"http://127.0.0.1:{ManagerFixture.FreePort()}/hook/";
			using (var listener = new HttpListener())
			{
				listener.Prefixes.Add(url);
				listener.Start();
				Manager.Json(HttpMethod.Post, "api/v1/webhook/create", new { name = "jam", url, secretToken = "t0ken", events = new[] { "PrinterJam" } });
				Manager.Json(HttpMethod.Post, "api/v1/plugin/printers/notificationrules", new
				{
					category = "PrinterStatusMonitor", name = "jam", sender = "Webhook", destination = "PrinterJam", subject = "jam at $DEVICENAME", message = "", language = "en", priority = "Normal",
					options = new { includeIp = true },
					uiConditions = new[] { new { @event = new { type = "Occured" }, filters = new[] { new { name = "AlertCode", operation = "Equal", values = new[] { "8" } } } } }
				});
				// The monitor's first report: the printer is up with the stand-in's toner alert.
				var first = PrinterStatusFixture.WaitFor(Printer, p => (string)p["status"] == "Up" && (string)p["popup"] == "Black Toner Low");
				Assert.Equal("Up", (string)first["status"]);
				Assert.Equal("Black Toner Low", (string)first["popup"]);

				// The printer's alert becomes a paper jam (prtAlertCode jam(8)).
				m_printer.E2E.ChangePrinter(c => c.Replace("integer 1104", "integer 8").Replace("\"Black Toner Low\"", "\"Paper Jam\""));

				var context = listener.GetContextAsync();
				Assert.True(context.Wait(240000), "no webhook post");
				Assert.Equal("PrinterJam", context.Result.Request.Headers["X-Mc-Event"]);
				Assert.Contains("jam at ", new StreamReader(context.Result.Request.InputStream).ReadToEnd());
				context.Result.Response.Close();
				Assert.Equal("Paper Jam", (string)PrinterStatusFixture.WaitFor(Printer, p => (string)p["popup"] == "Paper Jam", 30)["popup"]);
			}
		}

		/// <summary>A dashboard panel's data, asked as the dashboard asks it.</summary>
		JArray PanelData(string i_panel, object i_settings)
		{
			var response = Manager.Send(HttpMethod.Post, "api/v1/dashboards/dashboard/data", new { dataClassNamePrefix = i_panel, settings = JsonConvert.SerializeObject(i_settings) },
				Manager.Cookie, r => r.Headers.Add("Accept-Language", "en"));
			var data = response.Content.ReadAsStringAsync().Result;
			Assert.True(response.IsSuccessStatusCode, i_panel + ": " + data);
			return JArray.Parse(JsonConvert.DeserializeObject<string>(data));
		}

		/// <summary>Today's C00 on the printer's daily counter panel (color + black/white pages).</summary>
		long TodaysCount() => (long)PanelData("PrintCounterPanel", new { deviceId = m_printer.PrinterId, printCounterType = "ColorVsWhiteBlack", frequency = "Daily" })
			.Last()["series"].Sum(v => (double)v["value"]);

		/// <summary>True once a counter reading of the printer is on the Manager (the meter capture's device list has it).</summary>
		bool HasCounters() => Manager.Json(HttpMethod.Post, "api/v1/tables/CounterDeviceID/query/Printer/%5B%5D/false/false", new { }).ToString().Contains(m_printer.PrinterId);

		/// <summary>The daily counter, and the Top10 panels that rank the printers by their daily counters and statuses.</summary>
		[Fact]
		public void CounterReadingsOfThePrinterBecomeItsDailyCounterThatTheTop10PanelsRank()
		{
			Assert.True(PrinterStatusFixture.WaitFor(HasCounters, c => c), "no counter reading");
			var before = TodaysCount();

			// The printer prints 100 pages: the next reading adds them to today's counter.
			m_printer.E2E.ChangePrinter(c => Regex.Replace(c, @"(\.1\.3\.6\.1\.2\.1\.43\.10\.2\.1\.4\.1\.1 counter )(\d+)", m => m.Groups[1].Value + (long.Parse(m.Groups[2].Value) + 100)));
			Assert.Equal(before + 100, PrinterStatusFixture.WaitFor(TodaysCount, c => c == before + 100));

			var top10 = PanelData("PrintCounterTop10Panel", new { deviceGroupId = Guid.Empty, printCounterType = "ColorVsWhiteBlack", frequency = "Daily", localTime = DateTime.Now });
			Assert.StartsWith(m_printer.PrinterId, (string)Assert.Single(top10)["name"]);
			PanelData("PrintServiceLevelWorst10Panel", new { deviceGroupId = Guid.Empty, errorType = "ServiceCallOrErrorOrWarning", frequency = "Daily", localTime = DateTime.Now });
		}

		[Fact]
		public void MeterCaptureMailsThePrintersCounters()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var sink = global::Tests.Shared.SmtpSink.Answer(listener);
			Manager.Json(HttpMethod.Post, "api/v1/localconfigs/base/$mail$$", JsonConvert.SerializeObject(new { server = "127.0.0.1", port = ((IPEndPoint)listener.LocalEndpoint).Port, fromAddress = "mc@example.com" }));
			// The counter reader's reading is on the Manager (the life count, C00, is service-mode counter 101).
			Assert.True(PrinterStatusFixture.WaitFor(HasCounters, c => c), "no counter reading");

			var contents = JsonConvert.SerializeObject(new
			{
				destination = JsonConvert.SerializeObject(new { tos = new[] { "meter@example.com" }, ccs = new string[0], languageName = "en" }),
				subject = "Meter", fileFormat = JsonConvert.SerializeObject(new { title = "CSV", data = "Csv" }), counters = new[] { 101 }
			});
			Manager.Json(HttpMethod.Post, "api/v1/tasks/scheduledwithtargets", new
			{
				scheduledTaskAndTargets = new
				{
					scheduledTask = new { ownerClass = "MeterCapture", name = "meter", target = "Device", useTargetTZ = false, contents, anyRegion = true, schedule = new { startDate = DateTime.UtcNow.ToString("s"), timezone = "UTC" } },
					targets = new { D = new[] { m_printer.PrinterId } }
				},
				regionIds = new[] { Guid.Empty }
			});

			Assert.True(sink.Wait(90000), "no meter mail");
			Assert.Contains("RCPT TO:<meter@example.com>", sink.Result);
			var lines = sink.Result.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
			var start = Array.FindIndex(lines, l => l.Contains("ServiceModeCounter.csv")) + 1;
			while (lines[start].Length != 0) start++;
			var csv = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(string.Concat(lines.Skip(start + 1).TakeWhile(l => l.Length != 0))));
			Assert.Matches("SN123.*,12[34]45", csv);
		}
	}
}
