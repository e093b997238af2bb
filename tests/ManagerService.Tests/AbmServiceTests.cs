using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Selnevel.BRIDEMEX.MC.Commons.CryptUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Stubs.AbmDevice;
using Xunit;

namespace ManagerService.Tests
{
	/// <summary>
	/// The Manager and the Agent of ManagerAgentFixture; the stand-in printer's snmpd lists the address-book services
	/// (canWebServiceInfo rows), which stubs/AbmDevice answers on 127.0.0.1:80 (057's client sends plain HTTP to port 80).
	/// Discovery from the Manager finds the printer, and the Manager has the Agent check its address-book ability.
	/// </summary>
	public sealed class AbmServiceFixture : IDisposable
	{
		const string Table = ".1.3.6.1.4.1.1602.1.3.3.1.20.3.1";
		public readonly AbmDeviceService Device = new AbmDeviceService(80);
		public readonly ManagerAgentFixture E2e;
		public readonly string DeviceId;
		/// <summary>The ability check the Manager started on the Agent after the discovery (a direct subtask).</summary>
		public readonly SubtaskInstanceDTO Ability;

		public AbmServiceFixture()
		{
			try
			{
				E2e = new ManagerAgentFixture($"\noverride {Table}.2.1.1 integer 1\noverride {Table}.3.1.1 octet_str \"ImportAddressBook\"\noverride {Table}.4.1.1 octet_str \"{Device.Url}active/ImportAddressBook\"\n"
					+ $"override {Table}.2.1.2 integer 1\noverride {Table}.3.1.2 octet_str \"ExportAddressBook\"\noverride {Table}.4.1.2 octet_str \"{Device.Url}active/ExportAddressBook\"\n");
				var manager = E2e.Manager;
				var me = manager.Json(HttpMethod.Get, "api/v1/accounts/me");
				me["anyRegion"] = true;
				manager.Json(HttpMethod.Post, "api/v1/accounts/" + me["userId"], me);
				manager.Json(HttpMethod.Post, "api/v1/localconfigs/base/commSettings", "{\"timeout\":2,\"retries\":1}");
				manager.Json(HttpMethod.Post, "api/v1/plugin/printers/discover", "127.0.0.1");
				for (int i = 0; i < 60 && DeviceId == null; i++, Thread.Sleep(1000))
					DeviceId = (string)JArray.Parse(manager.Send(HttpMethod.Get, "api/v1/devices/agents/" + E2e.AgentId, i_sign: Sign).Content.ReadAsStringAsync().Result).FirstOrDefault()?["deviceId"];
				Assert.NotNull(DeviceId);

				var log = Path.Combine(E2e.AgentDir, "Log/mcagent.log");
				Assert.True(ManagerAgentFixture.WaitFor(log, "name=AbmAbilityAcquire", 60), "no ability check on the agent");
				var id = Regex.Match(ManagerAgentFixture.Read(log), "Try to start task: taskId=([-0-9a-f]+), name=AbmAbilityAcquire").Groups[1].Value;
				for (int i = 0; i < 60 && !(Ability?.IsTerminated() ?? false); i++, Thread.Sleep(1000))
					Ability = manager.Json(HttpMethod.Get, "api/v1/tasks/directsubtask/" + id).ToObject<SubtaskInstanceDTO>();
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		/// <summary>Signs a request as the agent does its own to the Manager.</summary>
		public void Sign(HttpRequestMessage i_request)
		{
			i_request.Headers.Add("X-Selnevel-CCAID", E2e.AgentId);
			i_request.Headers.Add("X-Selnevel-Date", DateTime.UtcNow.ToString("R"));
			i_request.Headers.TryAddWithoutValidation("Authorization", AgentAuth.MakeAuthHeaderValue(E2e.AgentKey, i_request.Method, i_request.Headers));
		}

		public void Dispose()
		{
			E2e?.Dispose();
			Device.Dispose();
		}
	}

	public class AbmServiceTests : IClassFixture<AbmServiceFixture>
	{
		readonly AbmServiceFixture m_abm;
		ManagerFixture Manager => m_abm.E2e.Manager;

		public AbmServiceTests(AbmServiceFixture i_abm)
		{
			m_abm = i_abm;
		}

		[Fact]
		public void AbilityCheckAfterDiscoveryMarksThePrinterSupportingAddressBooks()
		{
			Assert.True(m_abm.Ability.Status == SubtaskInstanceDTO.TaskStatus.COMPLETED, m_abm.Ability.Result);
			var detail = JsonConvert.DeserializeObject<SubtaskResultDTO>(m_abm.Ability.Result).Detail;
			var ability = JsonConvert.DeserializeObject<AbilityAcquireResultDto>(detail);
			Assert.True(ability.IsSupport);
			Assert.Equal(DevicePlatform.NADA_XPT, ability.DevicePlatform);
		}

		/// <summary>
		/// A backup task started from the Manager for the printer (its department-ID credential stored as the agent stores one):
		/// the Agent exports the book from the stand-in and the Manager keeps it among the printer's backups.
		/// </summary>
		[Fact]
		public void BackupTaskFromTheManagerKeepsThePrintersAddressBookAmongItsBackups()
		{
			m_abm.Device.Books["AddressBook01"] = Tuple.Create("ASCII", System.Text.Encoding.ASCII.GetBytes("alice@example.com"));
			var credential = new DeviceAuthInfoDto { DeviceId = Guid.Parse(m_abm.DeviceId), Protocol = "deptid", Privilege = DeviceAuthInfoDto.AccessPrivilege.ReadWrite,
				AuthData = JsonConvert.SerializeObject(new WlsCredentialDto { AuthType = WlsCredentialDto.WlsAuthType.DeptID, Username = "7654321", Password = "7654321" }) };
			Manager.Send(HttpMethod.Post, "api/v1/devices/credentials", credential, i_sign: m_abm.Sign).EnsureSuccessStatusCode();
			var task = new
			{
				ownerClass = "AbmAddressBookBackup", name = "backup now", target = "Device", useTargetTZ = false,
				contents = JsonConvert.SerializeObject(new AddressBookBackupDto { AddressBookNames = new[] { SetType.AddressBook01 } }),
				schedule = new { startDate = DateTime.UtcNow.ToString("s"), timezone = "UTC" }
			};
			Manager.Json(HttpMethod.Post, "api/v1/tasks/scheduledwithtargets",
				new { scheduledTaskAndTargets = new { scheduledTask = task, targets = new { D = new[] { m_abm.DeviceId } } }, regionIds = new[] { Guid.Empty } });

			JToken backups = null;
			for (int i = 0; i < 90 && !(backups?.Count() > 0); i++, Thread.Sleep(1000))
				backups = Manager.Json(HttpMethod.Post, $"api/v1/backups/abm/{m_abm.DeviceId}", new { });
			Assert.Single(backups);
		}
	}
}
