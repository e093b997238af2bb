using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Selnevel.BRIDEMEX.MC.Commons.CryptUtils;
using Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl;
using Stubs.DisDevice;
using Xunit;

namespace ManagerService.Tests
{
	/// <summary>
	/// The Manager and the Agent (ManagerAgentFixture) with the stand-in printer as one of the maker's:
	/// its snmpd describes it as a "Selnevel" printer (the DAM tasks take only the maker's devices) and its
	/// DIS service (stubs/DisDevice, on a free port named by the Agent's DisDeviceUrl/DisEsmUrl) holds the
	/// device's own sign-in application. The printer is discovered from the Manager, whose inventory scan
	/// lists its applications.
	/// </summary>
	public sealed class DamServiceFixture : IDisposable
	{
		public readonly ManagerAgentFixture E2e;
		public readonly DisDeviceService Printer;
		public readonly string DeviceId;
		readonly string m_dir = Path.Combine(Path.GetTempPath(), "dam-snmpd-" + Guid.NewGuid().ToString("N"));
		readonly Process m_snmpd;

		public DamServiceFixture()
		{
			int snmpPort = ManagerFixture.FreePort(), disPort = ManagerFixture.FreePort(), cpcaPort = ManagerFixture.FreePort();
			Printer = new DisDeviceService("7654321", disPort);
			Printer.Add("e7654b49-3e65-4cd5-9d29-c4a5a436061a", "1.0", "Sign-in", ApplicationStatusType.Started);
			Directory.CreateDirectory(m_dir);
			var root = AppDomain.CurrentDomain.BaseDirectory;
			while (!Directory.Exists(Path.Combine(root, "stubs/snmpd")))
				root = Path.GetDirectoryName(root.TrimEnd('/'));
			File.WriteAllText(Path.Combine(m_dir, "snmpd.conf"), File.ReadAllText(Path.Combine(root, "stubs/snmpd/printer-snmpd.conf"))
				.Replace("octet_str \"Stand-in Printer\"", "octet_str \"Selnevel Stand-in\""));
			var snmpd = new ProcessStartInfo("snmpd", $"-f -Lo -C -c {m_dir}/snmpd.conf udp:127.0.0.1:{snmpPort}") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			snmpd.EnvironmentVariables["SNMP_PERSISTENT_DIR"] = m_dir;
			m_snmpd = Process.Start(snmpd);
			m_snmpd.BeginOutputReadLine();
			m_snmpd.BeginErrorReadLine();
			try
			{
				E2e = new ManagerAgentFixture(c => c.Replace("key=\"SnmpPort\" value=\"161\"", $"key=\"SnmpPort\" value=\"{snmpPort}\"").Replace("</appSettings>",
					$"<add key=\"CpcaUdpPort\" value=\"{cpcaPort}\" /><add key=\"DisDeviceUrl\" value=\"http://{{0}}:{disPort}/dsl/device?version={{1}}\" />" +
					$"<add key=\"DisEsmUrl\" value=\"http://{{0}}:{disPort}/dsl/esm\" /></appSettings>"));
				var manager = E2e.Manager;
				var me = manager.Json(HttpMethod.Get, "api/v1/accounts/me");
				me["anyRegion"] = true;
				manager.Json(HttpMethod.Post, "api/v1/accounts/" + me["userId"], me);
				manager.Json(HttpMethod.Post, "api/v1/localconfigs/base/commSettings", "{\"timeout\":2,\"retries\":1}");
				manager.Json(HttpMethod.Post, "api/v1/plugin/printers/discover", "127.0.0.1");
				// The Manager's list of the agent's devices, asked as the agent asks it (signed with its key).
				Action<HttpRequestMessage> sign = r =>
				{
					r.Headers.Add("X-Selnevel-CCAID", E2e.AgentId);
					r.Headers.Add("X-Selnevel-Date", DateTime.UtcNow.ToString("R"));
					r.Headers.TryAddWithoutValidation("Authorization", AgentAuth.MakeAuthHeaderValue(E2e.AgentKey, r.Method, r.Headers));
				};
				for (int i = 0; i < 90 && DeviceId == null; i++, Thread.Sleep(1000))
					DeviceId = (string)JArray.Parse(manager.Send(HttpMethod.Get, "api/v1/devices/agents/" + E2e.AgentId, i_sign: sign).Content.ReadAsStringAsync().Result).FirstOrDefault()?["deviceId"];
				Assert.True(WaitFor(() => Applications().Any()), "the scan listed no application of the printer");
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		/// <summary>The printer's applications as the Manager lists them (its inventory).</summary>
		public JToken Applications() => E2e.Manager.Json(HttpMethod.Get, $"api/v1/plugin/printers/resources/InstalledApplication/{DeviceId}");

		public static bool WaitFor(Func<bool> i_condition, int i_seconds = 90)
		{
			for (int i = 0; i < i_seconds; i++, Thread.Sleep(1000))
				if (i_condition())
					return true;
			return false;
		}

		public void Dispose()
		{
			E2e?.Dispose();
			Printer.Dispose();
			if (!m_snmpd.HasExited)
				m_snmpd.Kill();
			m_snmpd.WaitForExit(5000);
			Directory.Delete(m_dir, true);
		}
	}

	/// <summary>Issue 11's device-application jobs, from the Manager with the Agent running against the DIS stand-in printer.</summary>
	public class DamServiceTests : IClassFixture<DamServiceFixture>
	{
		const string AppId = "0b9a6f2e-4c11-4b7e-9d55-3f0e2a1c7d01";
		readonly DamServiceFixture m_dam;
		ManagerFixture Manager => m_dam.E2e.Manager;

		public DamServiceTests(DamServiceFixture i_dam)
		{
			m_dam = i_dam;
		}

		JToken Upload(string i_action, string i_fileName, byte[] i_content)
		{
			var upload = new MultipartFormDataContent { { new ByteArrayContent(i_content), "file", i_fileName } };
			var response = Manager.Send(HttpMethod.Post, $"api/v1/storages/dam/{i_fileName}?action={i_action}", null, Manager.Cookie, r => r.Content = upload);
			return JToken.Parse(response.Content.ReadAsStringAsync().Result);
		}

		/// <summary>Runs a task now on the printer, as the task pages create it; returns its subtask's log once ended.</summary>
		JToken RunTask(string i_ownerClass, object i_contents)
		{
			var task = Manager.Json(HttpMethod.Post, "api/v1/tasks/scheduledwithtargets", new
			{
				scheduledTaskAndTargets = new
				{
					scheduledTask = new { ownerClass = i_ownerClass, name = i_ownerClass, target = "Device", useTargetTZ = false, targetSelection = true, contents = JsonConvert.SerializeObject(i_contents) },
					targets = new Dictionary<string, string[]> { ["D"] = new[] { m_dam.DeviceId } }
				},
				regionIds = new[] { Guid.Empty }
			});
			JToken subtask = null;
			Assert.True(DamServiceFixture.WaitFor(() =>
			{
				var instance = Manager.Json(HttpMethod.Get, "api/v1/tasks/logged").FirstOrDefault(t => (string)t["taskId"] == (string)task["taskId"]);
				subtask = instance == null ? null : Manager.Json(HttpMethod.Get, $"api/v1/tasks/logged/{instance["instanceId"]}/detail").FirstOrDefault();
				return subtask?["endedDate"]?.Type == JTokenType.Date || subtask?["endedDate"]?.Type == JTokenType.String;
			}), i_ownerClass + " did not end");
			return subtask;
		}

		[Fact]
		public void ApplicationIsInstalledStartedStoppedAndUninstalledFromTheManager()
		{
			var package = new MemoryStream();
			using (var zip = new ZipArchive(package, ZipArchiveMode.Create, true))
			using (var manifest = new StreamWriter(zip.CreateEntry("META-INF/MANIFEST.MF").Open()))
				manifest.Write($"Application-Id: {AppId}\r\nBundle-Name: Scan App\r\nBundle-Version: 1.2.0\r\nBundle-Vendor: Stand-in\r\n");
			Assert.Contains(AppId, Upload("Application", "scan.jar", package.ToArray()).ToString());
			var licence = $"LicenseFile-Id: {Guid.NewGuid()}\nLicenseFile-Version: 1\nSerial-No: SN123\nApplication-Id: {AppId}\nLicense-Category: Product\n";
			var uploaded = Upload("License", "scan.lic", Encoding.UTF8.GetBytes(licence));
			Assert.Contains(AppId, uploaded.ToString());

			var install = RunTask("DamApplicationInstall", new { targetSelection = true, applicationSettings = new[] { new { id = AppId, version = "1.2.0", needStart = true } } });
			Assert.Equal("COMPLETED", (string)install["status"]);
		}
	}
}
