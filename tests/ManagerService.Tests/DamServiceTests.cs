using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Selnevel.BRIDEMEX.MC.Commons.CryptUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using DslStatus = Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl.ApplicationStatusType;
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

		public DamServiceFixture()
		{
			int disPort = ManagerFixture.FreePort(), cpcaPort = ManagerFixture.FreePort();
			Printer = new DisDeviceService("7654321", disPort);
			Printer.Add("e7654b49-3e65-4cd5-9d29-c4a5a436061a", "1.0", "Sign-in", DslStatus.Started);
			try
			{
				E2e = new ManagerAgentFixture((e2e, file, c) => file == "snmpd" ? c.Replace("octet_str \"Stand-in Printer\"", "octet_str \"Selnevel Stand-in\"") : file != "agent" ? c : c.Replace("</appSettings>",
					$"<add key=\"CpcaUdpPort\" value=\"{cpcaPort}\" /><add key=\"DisDeviceUrl\" value=\"http://{{0}}:{disPort}/dsl/device?version={{1}}\" />" +
					$"<add key=\"DisEsmUrl\" value=\"http://{{0}}:{disPort}/dsl/esm\" /></appSettings>"));
				var manager = E2e.Manager;
				var me = manager.Json(HttpMethod.Get, "api/v1/accounts/me");
				me["anyRegion"] = true;
				manager.Json(HttpMethod.Post, "api/v1/accounts/" + me["userId"], me);
				manager.Json(HttpMethod.Post, "api/v1/localconfigs/base/commSettings", "{\"timeout\":2,\"retries\":1}");
				// The scheme the printer downloads packages and licences by (the application settings).
				manager.Json(HttpMethod.Post, "api/v1/localconfigs/ApplicationManagement/dam-schema", "http");
				manager.Json(HttpMethod.Post, "api/v1/plugin/printers/discover", "127.0.0.1");
				// The Manager's list of the agent's devices, asked as the agent asks it (signed with its key).
				for (int i = 0; i < 90 && DeviceId == null; i++, Thread.Sleep(1000))
					DeviceId = (string)JArray.Parse(manager.Send(HttpMethod.Get, "api/v1/devices/agents/" + E2e.AgentId, i_sign: E2e.Sign).Content.ReadAsStringAsync().Result).FirstOrDefault()?["deviceId"];
				Assert.True(WaitFor(() => E2e.Manager.Json(HttpMethod.Get, $"api/v1/plugin/printers/resources/InstalledApplication/{DeviceId}").Any()), "the scan listed no application of the printer");
			}
			catch
			{
				Dispose();
				throw;
			}
		}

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
		}
	}

	/// <summary>The device-application jobs (licences, install, start and stop, uninstall, the SMS password), from the Manager with the Agent running against the DIS stand-in printer.</summary>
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
			// The form field named as the file: FileReceiver takes the field's name before its file name.
			var upload = new MultipartFormDataContent { { new ByteArrayContent(i_content), i_fileName, i_fileName } };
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

		/// <summary>An uploaded licence set active through the licence table's activation route.</summary>
		void Activate(Guid i_fileId)
		{
			Assert.True((bool)Manager.Json(HttpMethod.Post, $"api/v1/plugin/dam/licenses/{i_fileId}/active", true)["active"]);
		}

		Guid UploadLicence(string i_appId)
		{
			var fileId = Guid.NewGuid();
			var licence = $"LicenseFile-Id: {fileId}\nLicenseFile-Version: 1\nSerial-No: SN123\nApplication-Id: {i_appId}\nLicense-Category: Product\n";
			Assert.Contains(fileId.ToString(), Upload("License", "app.lic", Encoding.UTF8.GetBytes(licence)).ToString());
			return fileId;
		}

		JToken Table(string i_name) => Manager.Json(HttpMethod.Post, $"api/v1/tables/{i_name}/query", new { });

		DslStatus Status(string i_appId) => m_dam.Printer.Installed.Single(a => a.appDevInfo.id == i_appId).appDevInfo.status;

		[Fact]
		public void ApplicationIsInstalledStartedStoppedAndUninstalledFromTheManager()
		{
			var package = new MemoryStream();
			using (var zip = new ZipArchive(package, ZipArchiveMode.Create, true))
			using (var manifest = new StreamWriter(zip.CreateEntry("META-INF/MANIFEST.MF").Open()))
				manifest.Write($"Application-Id: {AppId}\r\nBundle-Name: Scan App\r\nBundle-Version: 1.2.0\r\nBundle-Vendor: Stand-in\r\n");
			Assert.Contains(AppId, Upload("Application", "scan.jar", package.ToArray()).ToString());
			var licence = UploadLicence(AppId);
			// The application table shows it waiting for an active licence; the licence table lists the licence with its application.
			Assert.Equal(2, (int)Table("Application")["data"].Single(a => (string)a["application"]["id"] == AppId)["caution"]); // ActiveLicenseNotFound
			Assert.Equal("Scan App", (string)Table("License")["data"].Single(l => (string)l["fileId"] == licence.ToString())["applicationName"]);
			Activate(licence);

			var install = RunTask("DamApplicationInstall", new { targetSelection = true, applicationSettings = new[] { new { id = AppId, version = "1.2.0", needStart = true } } });
			Assert.Equal("COMPLETED", (string)install["status"]);
			Assert.Equal(DslStatus.Started, Status(AppId));
			Assert.Contains("Scan App", JToken.Parse((string)JToken.Parse((string)install["result"])["detail"]).ToString());

			var app = new[] { new StartStopApplicationDto { Id = Guid.Parse(AppId), Versions = new[] { "all" }, Type = ApplicationDto.ApplicationType.Application } };
			Assert.Equal("COMPLETED", (string)RunTask("DamApplicationStop", new { targetSelection = true, startStopApplications = app })["status"]);
			Assert.Equal(DslStatus.Installed, Status(AppId));
			Assert.Equal("COMPLETED", (string)RunTask("DamApplicationStart", new { targetSelection = true, startStopApplications = app })["status"]);
			Assert.Equal(DslStatus.Started, Status(AppId));

			var uninstall = RunTask("DamApplicationUninstall", new { targetSelection = true,
				applicationSettings = new[] { new InstalledApplicationDto { Id = AppId, Version = "1.2.0", Type = ApplicationDto.ApplicationType.Application } } });
			Assert.Equal("COMPLETED", (string)uninstall["status"]);
			Assert.DoesNotContain(m_dam.Printer.Installed, a => a.appDevInfo.id == AppId);
			// The licence the printer gave back is kept for a transfer.
			Assert.Contains(Table("UninstalledLicense")["data"], l => (string)l["applicationId"] == AppId);
		}

		[Fact]
		public void LicenceIsDistributedToTheApplicationOnThePrinter()
		{
			const string printApp = "5d0c7a31-2b8e-4f6a-a1c4-7e9b0d2f6a13";
			m_dam.Printer.Add(printApp, "2.0", "Print App", DslStatus.Started);
			var licence = UploadLicence(printApp);
			Activate(licence);

			var distribute = RunTask("DamLicenseDistribute", new { targetSelection = true, licenseIds = new[] { licence.ToString() } });

			Assert.Equal("COMPLETED", (string)distribute["status"]);
			Assert.Contains(licence.ToString(), m_dam.Printer.Licenses[printApp]);
			Assert.Equal("app.lic", (string)JArray.Parse((string)JToken.Parse((string)distribute["result"])["detail"]).Single()["licenseFileName"]);
		}

		[Fact]
		public void LicenceConflictingWithAnActiveOneIsNotActivated()
		{
			const string appId = "3c2b1a09-8f7e-4d6c-b5a4-938271605f4e";
			Activate(UploadLicence(appId));
			var second = UploadLicence(appId);
			Assert.Equal(HttpStatusCode.Conflict, Manager.Send(HttpMethod.Post, $"api/v1/plugin/dam/licenses/{second}/active", true, Manager.Cookie).StatusCode);
		}

		[Fact]
		public void SmsPasswordIsChangedOnThePrinter()
		{
			var change = RunTask("DamChangeSmsPassword", new ChangeSmsPasswordDto { _CurrentPassword = "7654321", _NewPassword = "Sms-Pass-2" });

			Assert.Equal("COMPLETED", (string)change["status"]);
			Assert.Equal("Sms-Pass-2", m_dam.Printer.SmsPassword);
		}
	}
}
