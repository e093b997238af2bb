using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Stubs.CpcaPrinter;
using Stubs.DisDevice;
using Xunit;

namespace ManagerService.Tests
{
	/// <summary>
	/// The running Manager and Agent (ManagerAgentFixture) with the stand-in printer answering SNMP (snmpd), CPCA
	/// (its firmware) and DIS (its applications) on loopback, the Agent's CpcaUdpPort and DisDeviceUrl pointed at them.
	/// The printer at 127.0.0.1 is discovered from the Manager once; the Manager then starts the inventory scan on it.
	/// </summary>
	public sealed class PrinterInventoryFixture : IDisposable
	{
		public readonly CpcaPrinter Cpca = new CpcaPrinter();
		public readonly DisDeviceService Dis = new DisDeviceService("7654321", 0);
		public readonly ManagerAgentFixture E2e;
		public readonly Guid DeviceId;

		public PrinterInventoryFixture()
		{
			// Attribute 1050 of the device object: one firmware (type Main, name "MAIN" in US-ASCII, localize 0, version 0x0102, revision 3).
			Cpca.SetValue(101u, 1050, new byte[] { 0, 1, 4, 0, 3, 4, (byte)'M', (byte)'A', (byte)'I', (byte)'N', 0, 0, 1, 2, 0, 3 });
			Dis.Add("0f1e2d3c-0000-1000-8000-00e000c4ae6f", "1.5.0", "Scan App", ApplicationStatusType.Started).licenseInfo =
				new LicenseAppDeviceInfoType { licenseReqd = true, licenseStatus = LicenseStatusType.Installed };
			var disPort = new Uri(Dis.Url).Port;
			try
			{
				E2e = new ManagerAgentFixture((e2e, file, c) => file != "agent" ? c : c.Replace("key=\"CpcaUdpPort\" value=\"47545\"", $"key=\"CpcaUdpPort\" value=\"{Cpca.UdpPort}\"")
					.Replace("http://{0}/dsl/device", $"http://{{0}}:{disPort}/dsl/device"));
				var me = E2e.Manager.Json(HttpMethod.Get, "api/v1/accounts/me");
				me["anyRegion"] = true;
				E2e.Manager.Json(HttpMethod.Post, "api/v1/accounts/" + me["userId"], me);
				E2e.Manager.Json(HttpMethod.Post, "api/v1/localconfigs/base/commSettings", "{\"timeout\":2,\"retries\":1}");
				E2e.Manager.Json(HttpMethod.Post, "api/v1/plugin/printers/discover", "127.0.0.1");
				for (int i = 0; i < 60 && DeviceId == Guid.Empty; i++, Thread.Sleep(1000))
					DeviceId = Devices().Select(d => (Guid)d["deviceId"]).FirstOrDefault();
				Assert.NotEqual(Guid.Empty, DeviceId);
				// Discovery stores the read credential it found; the write one (the "private" community) is stored by the user's device credential route.
				E2e.Manager.Json(HttpMethod.Post, $"api/v1/devices/{DeviceId}/credentials", new { protocol = "snmpv1", privilege = 1,
					authData = JsonConvert.SerializeObject(new SnmpV1CredentialDto { Community = "private" }) });
				// The status monitor's cycle in minutes (10 by default): its posts bring the supplies.
				E2e.Manager.Json(HttpMethod.Post, "api/v1/localconfigs/PrinterStatus/interval", "1");
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		/// <summary>The Manager's devices of the agent, asked as the agent asks.</summary>
		public JArray Devices() => JArray.Parse(E2e.Manager.Send(HttpMethod.Get, "api/v1/devices/agents/" + E2e.AgentId, i_sign: E2e.Sign).Content.ReadAsStringAsync().Result);

		/// <summary>A value of the stand-in printer, read over SNMP as the Agent reads it.</summary>
		public string Snmp(string i_oid)
		{
			Selnevel.PelneNex.Protocol.Snmp.Constants.SNMP_PORT = E2e.SnmpPort;
			var parameters = new SnmpV1Parameters { Timeout = 1000, Retries = 1 };
			parameters.AddCommunityNames("public");
			var request = new SmopRequest();
			request.Gets.Add(new RequestOid("value", i_oid));
			return request.GetResponse(IPAddress.Loopback, parameters).GetOid("value").GetValueAsString();
		}

		/// <summary>Asks the Manager until the answer passes the check (the Agent's posts come in their time).</summary>
		public JToken WaitFor(string i_path, Func<JToken, bool> i_check, int i_seconds = 60)
		{
			JToken result = null;
			for (int i = 0; i < i_seconds && !(result != null && i_check(result)); i++, Thread.Sleep(1000))
				result = E2e.Manager.Json(HttpMethod.Get, i_path);
			return result;
		}

		public void Dispose()
		{
			E2e?.Dispose();
			Dis.Dispose();
			Cpca.Dispose();
		}
	}

	public class PrinterInventoryServiceTests : IClassFixture<PrinterInventoryFixture>
	{
		readonly PrinterInventoryFixture m_printer;
		ManagerFixture Manager => m_printer.E2e.Manager;

		public PrinterInventoryServiceTests(PrinterInventoryFixture i_printer)
		{
			m_printer = i_printer;
		}

		[Fact]
		public void InventoryScanAfterDiscoveryBringsOptionsFirmwareAndApplicationsToTheManager()
		{
			var id = m_printer.DeviceId;
			var options = m_printer.WaitFor("api/v1/plugin/printers/resources/OptionUnitDTO/" + id, r => r.Any());
			Assert.Contains(options, o => (string)o["optionUnitDescription"] == "Stand-in Finisher");
			var firmware = Assert.Single(Manager.Json(HttpMethod.Get, "api/v1/plugin/printers/resources/FirmwareDTO/" + id));
			Assert.Equal(new[] { "MAIN", "01.02", "00.03" }, new[] { (string)firmware["name"], (string)firmware["version"], (string)firmware["revision"] });
			var app = Assert.Single(Manager.Json(HttpMethod.Get, "api/v1/plugin/printers/resources/InstalledApplication/" + id));
			Assert.Equal("Scan App", (string)app["application"]["name"]);
		}

		[Fact]
		public void RestartStartedOnTheManagerResetsThePrinterOverSnmp()
		{
			// A one-time PrinterPower task for the printer, starting now: the Manager runs it at once on the printer's agent.
			Manager.Json(HttpMethod.Post, "api/v1/tasks/scheduledwithtargets", new
			{
				scheduledTaskAndTargets = new
				{
					scheduledTask = new { ownerClass = "PrinterPower", name = "restart", target = "Device", useTargetTZ = false, contents = "{\"action\":\"Restart\"}",
						schedule = new { startDate = DateTime.UtcNow.ToString("s"), timezone = "UTC" } },
					targets = new { D = new[] { m_printer.DeviceId } }
				},
				regionIds = new[] { Guid.Empty }
			});
			string reset = null;
			for (int i = 0; i < 60 && reset != "4"; i++, Thread.Sleep(1000))
				reset = m_printer.Snmp("1.3.6.1.2.1.43.5.1.1.3.1");
			// prtGeneralReset: powerCycleReset(4).
			Assert.Equal("4", reset);
		}

		[Fact]
		public void DeviceRenamedOnTheManagerIsWrittenToThePrintersSysName()
		{
			Manager.Json(HttpMethod.Post, $"api/v1/devices/{m_printer.DeviceId}/attributes", new { deviceName = "front-desk", location = "Room 101" });
			string name = null;
			for (int i = 0; i < 60 && name != "front-desk"; i++, Thread.Sleep(1000))
				name = m_printer.Snmp("1.3.6.1.2.1.1.5.0");
			Assert.Equal("front-desk", name);
			Assert.Equal("Room 101", m_printer.Snmp("1.3.6.1.2.1.1.6.0"));
		}

		[Fact]
		public void SuppliesOfTheStatusMonitorAreListedByThePrintersApi()
		{
			var supplies = m_printer.WaitFor("api/v1/plugin/printers/suppliesinfo/" + m_printer.DeviceId, r => r.Count() >= 2, 150);
			Assert.Equal(new[] { "Black Toner:800", "Cyan Toner:450" }, supplies.Select(y => y["name"] + ":" + y["permille"]).OrderBy(n => n));
		}
	}
}
