using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Stubs.FirmwareDevice;
using Xunit;

namespace ManagerService.Tests
{
	/// <summary>
	/// The Manager and the activated Agent (ManagerAgentFixture) with the firmware SOAP service on an HTTPS port, the Agent's
	/// L-CDS relay on an HTTP port and the snmpd printer made a Selnevel printer whose serial number the firmware device
	/// stand-in answers to; the Agent sends that stand-in its update requests.
	/// </summary>
	public sealed class FirmwareServiceFixture : IDisposable
	{
		public const string SetId = "10000000000000000001";
		public readonly FirmwareDeviceService Device = new FirmwareDeviceService("AAA00020", "00.50");
		public readonly int RelayPort = ManagerFixture.FreePort();
		public readonly ManagerAgentFixture E2e;
		public readonly Lazy<JToken> Registered;
		public readonly Lazy<JToken> Updated;

		public FirmwareServiceFixture()
		{
			int wcfHttps = ManagerFixture.FreePort();
			E2e = new ManagerAgentFixture((e2e, file, text) =>
			{
				switch (file)
				{
					case "manager":
						// The SOAP service's HTTPS port takes the Manager's certificate (one trusted certificate per name).
						var https = System.Text.RegularExpressions.Regex.Match(text, "key=\"HttpsPort\" value=\"(\\d+)\"").Groups[1].Value;
						foreach (var ext in new[] { ".cer", ".pvk" })
							File.Copy(Path.Combine(e2e.Config, ".mono/httplistener", https + ext), Path.Combine(e2e.Config, ".mono/httplistener", wcfHttps + ext));
						return text.Replace("key=\"WcfHttpsPort\" value=\"0\"", $"key=\"WcfHttpsPort\" value=\"{wcfHttps}\"");
					case "agent":
						return text.Replace("http://{0}/active/cds", $"http://{{0}}:{new Uri(Device.Url).Port}/active/cds");
					case "snmpd":
						return text.Replace("\"SN123\"", $"\"{Device.SerialNumber}\"").Replace("\"Stand-in Printer\"", "\"Selnevel Printer\"");
					case "configs":
						var configs = JObject.Parse(text);
						configs["LCdsHttpPort"] = RelayPort.ToString();
						return configs.ToString();
				}
				return text;
			});
			Registered = new Lazy<JToken>(Register);
			Updated = new Lazy<JToken>(Update);
		}

		/// <summary>The archive uploaded (checked: ApprovalPending) and registered (Ended) through api/v1/plugin/dfus.</summary>
		JToken Register()
		{
			var dir = Path.Combine(E2e.Config, "firm");
			Directory.CreateDirectory(dir);
			var zip = global::Tests.Shared.FirmwareArchive.Make(dir, SetId, "10000000000000001001");
			var upload = new MultipartFormDataContent { { new ByteArrayContent(File.ReadAllBytes(zip)), "firm.zip", "firm.zip" } };
			var posted = E2e.Manager.Send(HttpMethod.Post, "api/v1/plugin/dfus/firmwares/upload", null, E2e.Manager.Cookie, r => r.Content = upload);
			Assert.Equal("\"Success\"", posted.Content.ReadAsStringAsync().Result);
			Assert.Equal("ApprovalPending", (string)WaitWhile("Uploading")["progress"]);
			E2e.Manager.Json(HttpMethod.Post, "api/v1/plugin/dfus/firmwares/register/All");
			return WaitWhile("Registering");
		}

		/// <summary>
		/// The printer discovered, then a firmware update task for it; its row of the update log once Complete (or the
		/// last one read).
		/// </summary>
		JToken Update()
		{
			_ = Registered.Value;
			var manager = E2e.Manager;
			var me = manager.Json(HttpMethod.Get, "api/v1/accounts/me");
			me["anyRegion"] = true;
			manager.Json(HttpMethod.Post, "api/v1/accounts/" + me["userId"], me);
			manager.Json(HttpMethod.Post, "api/v1/localconfigs/base/commSettings", "{\"timeout\":5,\"retries\":1}");
			manager.Json(HttpMethod.Post, "api/v1/plugin/printers/discover", "127.0.0.1");
			JToken printer = null;
			for (int i = 0; i < 60 && printer == null; i++, Thread.Sleep(1000))
				printer = JArray.Parse(manager.Send(HttpMethod.Get, "api/v1/devices/agents/" + E2e.AgentId, i_sign: E2e.Sign).Content.ReadAsStringAsync().Result)
					.FirstOrDefault(d => (string)d["serialNumber"] == Device.SerialNumber);
			Assert.NotNull(printer);

			manager.Json(HttpMethod.Post, "api/v1/tasks/scheduledwithtargets", new
			{
				scheduledTaskAndTargets = new
				{
					scheduledTask = new { ownerClass = "FirmwareUpdate", name = "update", target = "Device", useTargetTZ = false, contents = "", anyRegion = true,
						schedule = new { startDate = DateTime.UtcNow.ToString("s"), timezone = "UTC" } },
					targets = new { D = new[] { (string)printer["deviceId"] } },
				},
				regionIds = new[] { Guid.Empty },
			});
			JToken log = null;
			for (int i = 0; i < 120 && log?["status"].ToObject<DeliveryStatus>() != DeliveryStatus.Complete; i++, Thread.Sleep(2000))
				log = manager.Json(HttpMethod.Post, "api/v1/tables/FirmUpdateLog/query/" + Guid.Empty, new { })["data"]
					.FirstOrDefault(r => (string)r["serialNumber"] == Device.SerialNumber);
			return log;
		}

		JToken WaitWhile(string i_progress)
		{
			var progress = E2e.Manager.Json(HttpMethod.Get, "api/v1/plugin/dfus/firmwares/progress");
			for (int i = 0; i < 120 && (string)progress["progress"] == i_progress; i++, Thread.Sleep(500))
				progress = E2e.Manager.Json(HttpMethod.Get, "api/v1/plugin/dfus/firmwares/progress");
			return progress;
		}

		public void Dispose()
		{
			E2e.Dispose();
			Device.Dispose();
		}
	}

	public class FirmwareServiceTests : IClassFixture<FirmwareServiceFixture>
	{
		readonly FirmwareServiceFixture m_dfu;
		ManagerFixture Manager => m_dfu.E2e.Manager;
		static readonly string BaseSetId = FirmwareServiceFixture.SetId.Substring(0, 17);

		public FirmwareServiceTests(FirmwareServiceFixture i_dfu)
		{
			m_dfu = i_dfu;
		}

		[Fact]
		public void FirmwareArchiveIsUploadedAndRegistered()
		{
			var ended = m_dfu.Registered.Value;
			Assert.True((string)ended["progress"] == "Ended", ended.ToString());
			Assert.Contains("\"Succeeded\"", (string)ended["detail"]);
			Assert.Equal("GROUP-A", (string)Manager.Json(HttpMethod.Get, "api/v1/plugin/dfus/firmwares/" + BaseSetId)["baseSetInfo"]["firmGroupName"]);
		}

		[Fact]
		public void DeliverySettingsAndFirmwareStatusAreChanged()
		{
			_ = m_dfu.Registered.Value;
			Manager.Json(HttpMethod.Post, $"api/v1/plugin/dfus/firmwares/{BaseSetId}/deliverysettings/OnlyDifference");
			Assert.Equal("OnlyDifference", (string)Manager.Json(HttpMethod.Get, "api/v1/plugin/dfus/firmwares/" + BaseSetId)["updateRange"]);
			Manager.Json(HttpMethod.Post, $"api/v1/plugin/dfus/firmwares/{BaseSetId}/deliverysettings/All");
			// BaseStatus Stop (2), then Public (1)
			Assert.Equal(2, (int)Manager.Json(HttpMethod.Post, $"api/v1/plugin/dfus/firmwares/{BaseSetId}/status")["Status"]);
			Assert.Equal(1, (int)Manager.Json(HttpMethod.Post, $"api/v1/plugin/dfus/firmwares/{BaseSetId}/status")["Status"]);
		}

		/// <summary>
		/// A firmware update task for the discovered printer: the Agent asks the device stand-in, which gets its delivery and
		/// download info through the Agent's relay, downloads, posts update start and end; the update log shows it complete.
		/// </summary>
		[Fact]
		public void UpdateTaskUpdatesThePrinterThroughTheAgentsRelay()
		{
			var log = m_dfu.Updated.Value;
			Assert.Equal(DeliveryStatus.Complete, log["status"].ToObject<DeliveryStatus>());
			Assert.Equal("01.00", m_dfu.Device.Version);
		}

		/// <summary>The firmware update report task mails its CSV, which lists the printer's completed update.</summary>
		[Fact]
		public void FirmwareUpdateReportIsMailedWithTheUpdate()
		{
			_ = m_dfu.Updated.Value;
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var sink = global::Tests.Shared.SmtpSink.Answer(listener);
			Manager.Json(HttpMethod.Post, "api/v1/localconfigs/base/$mail$$", JsonConvert.SerializeObject(new { server = "127.0.0.1", port = ((IPEndPoint)listener.LocalEndpoint).Port, fromAddress = "mc@example.com" }));
			// The stored contents lose every backslash (ScheduledTaskEntity), so the JSON inside them is written with single quotes.
			var destination = "{'tos':['ops@example.com'],'ccs':[],'languageName':'en'}";
			var settings = $"{{'devices':'{Guid.Empty}','options':{{}}}}";
			Manager.Json(HttpMethod.Post, "api/v1/tasks/scheduled", new
			{
				ownerClass = "Report", name = "firmware report", target = "Manager", useTargetTZ = false, anyRegion = true,
				contents = JsonConvert.SerializeObject(new { ownerClass = "FirmwareUpdate", format = "Csv", subject = "Firmware", settings, destination }),
				schedule = new { startDate = DateTime.UtcNow.ToString("s"), timezone = "UTC" },
			});

			Assert.True(sink.Wait(60000));
			var csv = global::Tests.Shared.SmtpSink.Attachment(sink.Result, "Report_FirmwareUpdate.csv");
			Assert.Contains(m_dfu.Device.SerialNumber, csv);
			Assert.Contains("complete", csv.ToLowerInvariant());
		}

		/// <summary>
		/// The Manager asks its own SOAP service through the Agent's relay; the test file its testCommunication names
		/// downloads with the size and hash it gives.
		/// </summary>
		[Fact]
		public void LCdsConnectionTestGoesThroughTheAgentsRelay()
		{
			var relay = $"http://127.0.0.1:{m_dfu.RelayPort}/ws/basic/";
			Assert.True((bool)Manager.Json(HttpMethod.Post, "api/v1/plugin/dfus/lcds/testcommunication", relay));
			XNamespace cds = "http://www.selnevel.com/ns/active/cds/";
			using (var web = new WebClient())
			using (var sha1 = System.Security.Cryptography.SHA1.Create())
			{
				web.Headers["Content-Type"] = "text/xml; charset=utf-8";
				web.Headers["SOAPAction"] = "\"" + cds.NamespaceName + "testCommunication\"";
				var reply = XDocument.Parse(web.UploadString(relay, "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
					"<testCommunication xmlns=\"http://www.selnevel.com/ns/active/cds/\"><serialNumber>AAA00001</serialNumber></testCommunication></s:Body></s:Envelope>"));
				var content = web.DownloadData((string)reply.Descendants(cds + "fileUrl").Single());
				Assert.Equal((long)reply.Descendants(cds + "fileSize").Single(), content.Length);
				Assert.Equal(Convert.FromBase64String((string)reply.Descendants(cds + "fileHashcode").Single()), sha1.ComputeHash(content));
			}
		}
	}
}
