using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Selnevel.BRIDEMEX.MC.Commons.CryptUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Node.Storage.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DcmDeviceConfigurationBackup;
using Stubs.AbmDevice;
using Stubs.DcmDevice;
using Stubs.WlsDevice;
using Xunit;

namespace ManagerService.Tests
{
	public class DcmServiceTests : IClassFixture<ManagerFixture>
	{
		readonly ManagerFixture m_manager;

		public DcmServiceTests(ManagerFixture i_manager)
		{
			m_manager = i_manager;
		}

		HttpResponseMessage Upload(string i_path, byte[] i_file, string i_name)
		{
			var upload = new MultipartFormDataContent { { new ByteArrayContent(i_file), "file", i_name } };
			return m_manager.Send(HttpMethod.Post, "api/v1/storages/" + i_path, null, m_manager.Cookie, r => r.Content = upload);
		}

		/// <summary>The path names the backup and its password: a wrong one is refused; the view and the list show the backup without the password.</summary>
		[Fact]
		public void EncryptedConfigurationBackupIsRefusedWithAWrongPasswordAndViewedAndListedWithoutIt()
		{
			byte[] dcm = DcmTestData.EncryptedDcm("s3cret", "address_book_settings");
			Assert.Equal(HttpStatusCode.BadRequest, Upload("office/wrong?action=DcmData", dcm, "office.dcm").StatusCode);

			var stored = JToken.Parse(Upload("office/s3cret?action=DcmData", dcm, "office.dcm").Content.ReadAsStringAsync().Result);
			var view = m_manager.Json(HttpMethod.Get, "api/v1/plugin/dcm/data/manage/dcmdata/" + (string)stored["dcmId"]);
			Assert.Equal("office", (string)view["name"]);
			Assert.Null(view["password"]);
			var listed = m_manager.Json(HttpMethod.Get, "api/v1/plugin/dcm/data/manage/dcmdata").Single(d => (string)d["dcmId"] == (string)stored["dcmId"]);
			Assert.Equal("office", (string)listed["name"]);
			Assert.Null(listed["password"]);
		}

		[Fact]
		public void UploadedCertificateIsListedVerifiedAndDeleted()
		{
			Assert.Equal(HttpStatusCode.OK, Upload("dcm/certificates?action=Certificate", DcmTestData.Der, "test.cer").StatusCode);
			var cert = m_manager.Json(HttpMethod.Post, "api/v1/plugin/dcm/certificates?removable=false&cert=cert", new { })["data"].Single(c => (string)c["subject"] == "CN=dcm-test");
			var id = (string)cert["certId"];

			var verifying = (string)m_manager.Json(HttpMethod.Post, "api/v1/plugin/dcm/certificates/verify?iscert=true", new { });
			for (int i = 0; i < 60 && (bool)m_manager.Json(HttpMethod.Get, "api/v1/plugin/dcm/certificates/verify/" + verifying); i++)
				Thread.Sleep(500);
			Assert.NotEqual(0, (int)m_manager.Json(HttpMethod.Get, "api/v1/plugin/dcm/certificates/" + id)["valid"]);

			Assert.Equal(id, (string)m_manager.Json(HttpMethod.Delete, "api/v1/plugin/dcm/certificates/" + id)["certId"]);
			Assert.Equal(HttpStatusCode.NotFound, m_manager.Send(HttpMethod.Get, "api/v1/plugin/dcm/certificates/" + id, null, m_manager.Cookie).StatusCode);
		}
	}

	/// <summary>
	/// The Manager and the Agent of ManagerAgentFixture; the stand-in printer's service directory (SDS, port 80) lists the DCM service,
	/// which stubs/DcmDevice answers on 127.0.0.1:80 with the WLS token service beside it (the generic DCM platform signs in on port 80).
	/// Discovery from the Manager finds the printer; the Manager has the Agent check its DCM ability with the SDL credential it holds.
	/// </summary>
	public sealed class DcmServiceFixture : IDisposable
	{
		readonly SdsDeviceService m_sds = new SdsDeviceService(new Dictionary<string, string> { { "DCM", "http://127.0.0.1:80/active/DCM" } }, 80);
		public readonly DcmDeviceService Device = new DcmDeviceService(80);
		public readonly WlsStsStandIn Wls = new WlsStsStandIn("7654321", "7654321", 80);
		public readonly ManagerAgentFixture E2e;
		public readonly string DeviceId;
		/// <summary>The ability check the Manager started on the Agent after the discovery (a direct subtask).</summary>
		public readonly SubtaskInstanceDTO Ability;

		public DcmServiceFixture()
		{
			try
			{
				E2e = new ManagerAgentFixture((e2e, file, text) => text);
				var manager = E2e.Manager;
				AppDomain.CurrentDomain.SetData("DataDirectory", manager.Dir + "/");
				var me = manager.Json(HttpMethod.Get, "api/v1/accounts/me");
				me["anyRegion"] = true;
				manager.Json(HttpMethod.Post, "api/v1/accounts/" + me["userId"], me);
				manager.Json(HttpMethod.Post, "api/v1/localconfigs/base/commSettings", "{\"timeout\":2,\"retries\":1}");
				// The printer's SDL sign-in as a default WLS credential (the user's default credentials route), which the Agent tries for a device it holds none for.
				manager.Json(HttpMethod.Post, "api/v1/devices/defaultcredentials", new { credentialId = Guid.NewGuid(), protocol = "wls", privilege = "ReadWrite", anyAgent = true,
					authData = JsonConvert.SerializeObject(new[] { new WlsCredentialDto { AuthType = WlsCredentialDto.WlsAuthType.SDL, Username = "7654321", Password = "7654321" } }) });
				manager.Json(HttpMethod.Post, "api/v1/plugin/printers/discover", "127.0.0.1");
				for (int i = 0; i < 60 && DeviceId == null; i++, Thread.Sleep(1000))
					DeviceId = (string)JArray.Parse(manager.Send(HttpMethod.Get, "api/v1/devices/agents/" + E2e.AgentId, i_sign: E2e.Sign).Content.ReadAsStringAsync().Result).FirstOrDefault()?["deviceId"];
				Assert.NotNull(DeviceId);

				var log = Path.Combine(E2e.AgentDir, "Log/mcagent.log");
				Assert.True(ManagerAgentFixture.WaitFor(log, "name=DcmAbilityAcquire", 60), "no ability check on the agent");
				var id = Regex.Match(ManagerAgentFixture.Read(log), "Try to start task: taskId=([-0-9a-f]+), name=DcmAbilityAcquire").Groups[1].Value;
				for (int i = 0; i < 90 && !(Ability?.IsTerminated() ?? false); i++, Thread.Sleep(1000))
					Ability = manager.Json(HttpMethod.Get, "api/v1/tasks/directsubtask/" + id).ToObject<SubtaskInstanceDTO>();
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		public void Dispose()
		{
			E2e?.Dispose();
			Wls.Dispose();
			m_sds?.Dispose();
			Device.Dispose();
		}
	}

	public class DcmDeviceServiceTests : IClassFixture<DcmServiceFixture>
	{
		readonly DcmServiceFixture m_dcm;
		ManagerFixture Manager => m_dcm.E2e.Manager;

		public DcmDeviceServiceTests(DcmServiceFixture i_dcm)
		{
			m_dcm = i_dcm;
		}

		[Fact]
		public void AbilityCheckAfterDiscoveryReadsTheDevicesDcmVersionAndCommands()
		{
			Assert.True(m_dcm.Ability.Status == SubtaskInstanceDTO.TaskStatus.COMPLETED, m_dcm.Ability.Result);
			var ability = JsonConvert.DeserializeObject<DcmAbilityAcquireResultDto>(JsonConvert.DeserializeObject<SubtaskResultDTO>(m_dcm.Ability.Result).Detail);
			Assert.True(ability.Support);
			Assert.Equal(DevicePlatform.NADA_XPT, ability.Type);
			Assert.Equal("1.0", ability.Version);
			Assert.True(ability.CertificateSupport);
			Assert.Equal(SpSupport.Support, ability.SecurityPolicySupport);
		}

		object NowTask(string i_ownerClass, object i_contents) => new
		{
			scheduledTaskAndTargets = new
			{
				scheduledTask = new { ownerClass = i_ownerClass, name = i_ownerClass + " now", target = "Device", useTargetTZ = false, anyRegion = true,
					contents = JsonConvert.SerializeObject(i_contents), schedule = new { startDate = DateTime.UtcNow.ToString("s"), timezone = "UTC" } },
				targets = new { D = new[] { m_dcm.DeviceId } }
			},
			regionIds = new[] { Guid.Empty }
		};

		/// <summary>
		/// A configuration backup task from the Manager: the Agent exports the chosen settings from the stand-in (SwA attachment) and the
		/// Manager keeps the export among the printer's backups, where it is viewed and exported.
		/// </summary>
		[Fact]
		public void ConfigurationBackupTaskKeepsTheDevicesExportAmongItsBackups()
		{
			Manager.Json(HttpMethod.Post, "api/v1/tasks/scheduledwithtargets", NowTask("DcmDeviceConfigurationBackup",
				new DcmBackupSetting { DcmCommands = { "address_book_settings" }, _Password = "s3cret" }));

			BackupStorageFile backup = null;
			for (int i = 0; i < 90 && backup == null; i++, Thread.Sleep(1000))
				using (var storage = new BackupStorageProvider())
					backup = storage.GetLatestBackupFile(Guid.Parse(m_dcm.DeviceId), "dcm");
			Assert.NotNull(backup);
			var view = Manager.Json(HttpMethod.Get, $"api/v1/backups/{m_dcm.DeviceId}/{backup.LogicalPath}");
			Assert.Contains("address_book_settings", view.ToString());
			var export = Manager.Send(HttpMethod.Get, "api/v1/backups/export/dcm/" + backup.LogicalPath, i_cookie: Manager.Cookie).Content.ReadAsStringAsync().Result;
			Assert.Contains("<Command ID=\"address_book_settings\" />", export);
		}

		/// <summary>
		/// A certificate uploaded to the Manager is added to the device by a task (the Agent reads the device's certificates from its
		/// export, adds the new one and imports the archive); a certificate read from the device lists it among the device's CA
		/// certificates in the Manager, and a removal task takes it off the device again.
		/// </summary>
		[Fact]
		public void CertificateAddedToTheDeviceIsReadFromItAndRemoved()
		{
			m_dcm.Device.Settings = "";
			try
			{
				var upload = new MultipartFormDataContent { { new ByteArrayContent(DcmTestData.Der), "file", "test.cer" } };
				Manager.Send(HttpMethod.Post, "api/v1/storages/dcm/certificates?action=Certificate", null, Manager.Cookie, r => r.Content = upload).EnsureSuccessStatusCode();
				var id = (string)Manager.Json(HttpMethod.Post, "api/v1/plugin/dcm/certificates?removable=false&cert=cert", new { })["data"].Single(c => (string)c["subject"] == "CN=dcm-test")["certId"];

				Manager.Json(HttpMethod.Post, "api/v1/tasks/scheduledwithtargets", NowTask("AddCertificates", new { addIds = new[] { id } }));
				for (int i = 0; i < 90 && !DeviceCertificates().Contains("CN=dcm-test"); i++)
					Thread.Sleep(1000);
				Assert.Contains("CN=dcm-test", DeviceCertificates());

				Manager.Json(HttpMethod.Post, "api/v1/tasks/scheduledwithtargets", NowTask("GetCertificates", new { }));
				JToken listed = null;
				for (int i = 0; i < 90 && listed == null; i++, Thread.Sleep(1000))
					listed = Manager.Json(HttpMethod.Post, $"api/v1/plugin/dcm/certificates/device/{m_dcm.DeviceId}/cacerts", new { })["data"].FirstOrDefault(c => (string)c["subject"] == "CN=dcm-test");
				Assert.NotNull(listed);

				Manager.Json(HttpMethod.Post, "api/v1/tasks/scheduledwithtargets", NowTask("RemoveCertificates", new { delIds = new[] { id }, delKeyIds = new string[0] }));
				for (int i = 0; i < 90 && DeviceCertificates().Contains("CN=dcm-test"); i++)
					Thread.Sleep(1000);
				Assert.DoesNotContain("CN=dcm-test", DeviceCertificates());
			}
			finally
			{
				m_dcm.Device.Settings = null;
			}
		}

		/// <summary>
		/// A security-policy master made in the Manager and an audit task against it: the Agent reads the device's security policy
		/// (its export), compares it with the master and the Manager keeps the log, viewed with the device's actual policy.
		/// </summary>
		[Fact]
		public void SecurityPolicyAuditAgainstAMasterIsLoggedWithTheDevicesPolicy()
		{
			m_dcm.Device.DcmXml = pw => new DcmSettingsV1XPT().Serialize(pw);
			try
			{
				var master = Manager.Json(HttpMethod.Post, "api/v1/plugin/dcm/securitypolicies/masters", new { name = "strict" });
				Manager.Json(HttpMethod.Post, "api/v1/tasks/scheduledwithtargets", NowTask("SecurityPolicyMonitor", new MasterSetting { MasterId = (string)master["masterId"] }));

				SecurityPolicyLog log = null;
				for (int i = 0; i < 90 && log == null; i++, Thread.Sleep(1000))
					using (var provider = new PrinterDcmProvider())
						log = provider.GetSecuritPolicyLogs(Guid.Parse(m_dcm.DeviceId))?.FirstOrDefault();
				Assert.NotNull(log);
				var view = Manager.Json(HttpMethod.Get, "api/v1/plugin/dcm/securitypolicylog/" + log.LogId);
				// The printer's policy as read, and the audit of it against the master (which names no version): differed.
				Assert.Equal(m_dcm.DeviceId, (string)view["actualLog"]["DeviceId"]);
				Assert.Equal(SecurityPolicyAuditLogStatus.Differed, view["desiredLog"]["Status"].ToObject<SecurityPolicyAuditLogStatus>());
			}
			finally
			{
				m_dcm.Device.DcmXml = null;
			}
		}

		/// <summary>Subjects of the CA certificates in the device's zip files.</summary>
		string[] DeviceCertificates()
		{
			return m_dcm.Device.Files.Values.ToArray().Where(f => f.Length > 1 && f[0] == 'P' && f[1] == 'K')
				.SelectMany(f => new System.IO.Compression.ZipArchive(new MemoryStream(f)).Entries.Select(e =>
				{
					using (var data = new MemoryStream()) { e.Open().CopyTo(data); return new System.Security.Cryptography.X509Certificates.X509Certificate2(data.ToArray()).Subject; }
				})).ToArray();
		}

		/// <summary>An encrypted configuration uploaded to the Manager is distributed by a task: the device imports the file with its password.</summary>
		[Fact]
		public void DistributionTaskSendsTheUploadedConfigurationToTheDevice()
		{
			byte[] dcm = DcmTestData.EncryptedDcm("s3cret", "address_book_settings");
			var upload = new MultipartFormDataContent { { new ByteArrayContent(dcm), "file", "office.dcm" } };
			var stored = JToken.Parse(Manager.Send(HttpMethod.Post, "api/v1/storages/office/s3cret?action=DcmData", null, Manager.Cookie, r => r.Content = upload).Content.ReadAsStringAsync().Result);
			Manager.Json(HttpMethod.Post, "api/v1/tasks/scheduledwithtargets", NowTask("DcmDataDistribute", new { dcmId = (string)stored["dcmId"] }));

			for (int i = 0; i < 90 && m_dcm.Device.Imports.Count == 0; i++)
				Thread.Sleep(1000);
			var import = Assert.Single(m_dcm.Device.Imports);
			Assert.Equal("s3cret", import.Item1);
			Assert.Equal(dcm, import.Item2);
		}
	}
}
