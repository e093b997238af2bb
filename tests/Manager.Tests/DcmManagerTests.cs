using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DscMonitor;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.GetCerfiticates;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.GetCertificates;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.StorageActions;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DscMonitor;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.AbilityAcquire;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DistributeCertificates;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DistributeCertificates;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using System.Threading;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SecurityPolicyMonitor;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Manager.Tests
{
	public class DcmManagerTests
	{
		[Fact]
		public void SecurityPolicyMasterIsAddedUpdatedAndDeleted()
		{
			using (var provider = new PrinterDcmProvider())
			{
				var master = new SecurityPolicyMaster { Name = "strict", Version = "1.0", Num3 = 42, Str1 = "tls1.2" };
				master.SetBool(5, true);
				provider.SetSecurityPolicyMaster(master);

				var read = provider.GetSecurityPolicyMaster(master.MasterId);
				Assert.Equal("strict", read.Name);
				Assert.Equal(42, read.Num3);
				Assert.True(read.GetBool(5));
				Assert.NotNull(read.LastModified);

				read.Name = "strict-2";
				provider.SetSecurityPolicyMaster(read);
				Assert.Equal(new[] { "strict-2" }, provider.GetSecurityPolicyMasters().Where(m => m.MasterId == master.MasterId).Select(m => m.Name));

				Assert.Equal("strict-2", provider.DeleteSecurityPolicyMaster(master.MasterId).Name);
				Assert.Null(provider.GetSecurityPolicyMaster(master.MasterId));
				Assert.Null(provider.DeleteSecurityPolicyMaster(master.MasterId));
			}
		}

		[Fact]
		public void DscMonitorItemAndItsLogEntryAreKept()
		{
			var device = NodeTests.SeedDevice("dcm-monitored", "127.0.0.41");
			using (var provider = new PrinterDcmProvider())
			{
				var items = provider.AddOrUpdateDscMonitorItems(new DscMonitorItems("watch", new[] { "network/ipv4", "security/tls" }, new[] { "network" }));
				var read = provider.GetDscMonitorItems(items.MonitorItemsId);
				Assert.Equal(new[] { "network/ipv4", "security/tls" }, read.Nodes);
				Assert.Equal(new[] { "network" }, read.Groups);

				var dcmId = Guid.NewGuid();
				var at = DateTime.UtcNow.AddMinutes(-5);
				var log = provider.AddDscMonitorLog(device, at, DscMonitorLogStatus.Differed, dcmId, "watch.dcm", "spec-1",
					new[] { new DscMonitorDiff { Path = "security/tls", Expected = "on", Actual = "off" } });

				var digest = Assert.Single(provider.GetDscMonitorLogs(device, null));
				Assert.Equal(DscMonitorLogStatus.Differed, digest.Status);
				Assert.Equal(1, digest.NumOfDiffs);
				Assert.Equal("off", provider.GetDscMonitorLog(log.LogId).Diffs.Single().Actual);

				provider.UpdateDscMonitorLogLastModified(log.LogId, at.AddMinutes(3));
				Assert.Equal(log.LogId, provider.GetLastDscMonitorLog(device, dcmId).LogId);
				provider.PurgeDscMonitorLogs(at.AddMinutes(1));
				Assert.NotNull(provider.GetDscMonitorLog(log.LogId));
			}
		}

		[Fact]
		public void UploadedCertificateIsListed()
		{
			var subject = new CertificateStorageAction().Process(null, "dcm/certificates", "test.cer", new MemoryStream(DcmTestData.Der), null, "127.0.0.1");
			Assert.Equal("CN=dcm-test", subject);
			using (var provider = new PrinterDcmProvider())
			{
				var cert = Assert.Single(provider.GetCerts(), c => c.Subject == "CN=dcm-test");
				Assert.False(provider.IsPkcs12(cert.CertId));
				Assert.Equal(DcmTestData.Der, provider.GetCert(cert.CertId).RawData);
				Assert.Null(provider.GetKey(cert.CertId));
			}
		}
		[Fact]
		public void CertificatesReadFromADeviceAreListedForIt()
		{
			var device = NodeTests.SeedDevice("dcm-certs", "127.0.0.42");
			Func<byte[][], SubtaskInstanceDTO> read = certs => new SubtaskInstanceDTO { DeviceId = device, Status = SubtaskInstanceDTO.TaskStatus.COMPLETED,
				Result = JsonConvert.SerializeObject(new SubtaskResultDTO { Detail = JsonConvert.SerializeObject(new GetCertificatesSubtaskResultDto { Certs = certs, Keys = new byte[0][] }) }) };

			new GetCertificatesSubtaskHooker().Hook(read(new[] { DcmTestData.Der }));
			using (var provider = new PrinterDcmProvider())
				Assert.Equal("CN=dcm-test", Assert.Single(provider.GetCertsInDevice(device, null)).Subject);

			new GetCertificatesSubtaskHooker().Hook(read(new byte[0][]));
			using (var provider = new PrinterDcmProvider())
				Assert.Empty(provider.GetCertsInDevice(device, null));
		}

		[Fact]
		public void SecurityPolicyReviseErrorIsLoggedWithItsAudit()
		{
			var device = NodeTests.SeedDevice("dcm-audited", "127.0.0.43");
			var audit = new SecurityPolicyAuditResultDto { Status = SecurityPolicyAuditLogStatus.DifferedAndReviseError, Master = new SecurityPolicyBase { Version = "1.0" },
				Log = new SecurityPolicyLogDto { ChangedCount = 7, LoggedAt = DateTime.UtcNow, Version = "1.0" } };
			var sub = new SubtaskInstanceDTO { DeviceId = device, Status = SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED,
				Result = JsonConvert.SerializeObject(new SubtaskResultDTO { Detail = JsonConvert.SerializeObject(audit) }) };

			new SecurityPolicyMonitorSubtaskHooker().Hook(sub);

			var detail = JsonConvert.DeserializeObject<SecurityPolicyAuditSubtaskResultDto>(JsonConvert.DeserializeObject<SubtaskResultDTO>(sub.Result).Detail);
			using (var provider = new PrinterDcmProvider())
			{
				var log = Assert.Single(provider.GetSecuritPolicyLogs(device));
				Assert.Equal(7, log.ChangedCount);
				var auditLog = provider.GetAuditLogByLogId(log.LogId);
				Assert.Equal(SecurityPolicyAuditLogStatus.DifferedAndReviseError, auditLog.Status);
				Assert.Equal(auditLog.AuditLogId, detail.AuditLogId);
				Assert.Equal(7, provider.GetLogActualAndDesiredLog(log.LogId).DesiredCount);
			}
		}

		[Fact]
		public void RepeatedUnchangedDscMonitorResultKeepsOneLog()
		{
			var device = NodeTests.SeedDevice("dcm-dsc-same", "127.0.0.44");
			var dcmId = Guid.NewGuid();
			Func<SubtaskInstanceDTO> run = () => new DscMonitorSubtaskHooker().Hook(new SubtaskInstanceDTO { DeviceId = device, Status = SubtaskInstanceDTO.TaskStatus.COMPLETED,
				EndedDate = DateTime.UtcNow, Result = JsonConvert.SerializeObject(new SubtaskResultDTO { Detail = JsonConvert.SerializeObject(new DscMonitorSubtaskResultDto {
					Results = new[] { new DscMonitorResult { DcmId = dcmId, Filename = "m.dcm", DeviceSpecId = "spec-1", Status = DscMonitorLogStatus.NoDifference, Diffs = new DscMonitorDiff[0] } } }) }) });

			run();
			run();
			using (var provider = new PrinterDcmProvider())
				Assert.Equal(DscMonitorLogStatus.NoDifference, Assert.Single(provider.GetDscMonitorLogs(device, null)).Status);
		}

		/// <summary>A removal of a certificate goes to the certificate-capable devices holding it, with their platform.</summary>
		[Fact]
		public void CertificateRemovalTaskGoesToTheDevicesHoldingIt()
		{
			var device = NodeTests.SeedDevice("dcm-cert-holder", "127.0.0.45");
			var other = NodeTests.SeedDevice("dcm-cert-none", "127.0.0.46");
			NodeTests.SeedActiveAgent(device);
			foreach (var id in new[] { device, other })
				new DcmAbilityAcquireSubtaskHooker().Hook(new SubtaskInstanceDTO { DeviceId = id, Status = SubtaskInstanceDTO.TaskStatus.COMPLETED, Result = JsonConvert.SerializeObject(new SubtaskResultDTO {
					Detail = JsonConvert.SerializeObject(new DcmAbilityAcquireResultDto { Support = true, CertificateSupport = true, Type = DevicePlatform.NADA_XPT }) }) });
			new GetCertificatesSubtaskHooker().Hook(new SubtaskInstanceDTO { DeviceId = device, Status = SubtaskInstanceDTO.TaskStatus.COMPLETED, Result = JsonConvert.SerializeObject(new SubtaskResultDTO {
				Detail = JsonConvert.SerializeObject(new GetCertificatesSubtaskResultDto { Certs = new[] { DcmTestData.Der }, Keys = new byte[0][] }) }) });
			string certId;
			using (var provider = new PrinterDcmProvider())
				certId = provider.GetCertsInDevice(device, null).Single().CertId;
			var task = new ScheduledTask { OwnerClass = "RemoveCertificates", Name = "remove", AnyRegion = true,
				Contents = JsonConvert.SerializeObject(new DistributeCertificatesTaskDto { UseLinkedDevices = true, DelIds = new[] { certId }, DelKeyIds = new string[0] }) };

			new RemoveCertificatesTaskRunner().GoAsync(task);

			SubtaskInstance[] subtasks = null;
			for (var i = 0; i < 100 && !(subtasks?.Length > 0); i++, Thread.Sleep(100))
				using (var provider = new TaskControlProvider())
				{
					var instance = provider.GetTaskInstances("RemoveCertificates").SingleOrDefault(t => t.TaskId == task.TaskId);
					subtasks = instance == null ? null : provider.GetSubtaskInstances(instance.InstanceId).ToArray();
				}
			var subtask = Assert.Single(subtasks);
			Assert.Equal(device, subtask.DeviceId);
			Assert.Equal(DevicePlatform.NADA_XPT, JsonConvert.DeserializeObject<DistributeCertificatesSubtaskRequestDto>(subtask.Contents).DevicePlatform);
			using (var provider = new PrinterDcmProvider())
				provider.DeleteCert(certId);
		}

		/// <summary>
		/// The DSC monitor panel (dashboard data DscMonitorPanel): the devices of the user's region whose latest monitor log is a failure.
		/// </summary>
		[Fact]
		public void DscMonitorPanelListsTheDevicesWhoseLatestLogFailed()
		{
			var region = Seed.RegionAndUser("DSC floor", "127.0.49", "dsc-viewer");
			var failing = Seed.Device(region.RegionId, "127.0.49.1", "Selnevel", "PR-1", DevStatus.Up, DeviceStatusDTO.SeverityLevel.None);
			var mended = Seed.Device(region.RegionId, "127.0.49.2", "Selnevel", "PR-1", DevStatus.Up, DeviceStatusDTO.SeverityLevel.None);
			var at = DateTime.UtcNow.AddHours(-1);
			using (var provider = new PrinterDcmProvider())
			{
				provider.AddDscMonitorLog(failing, at, DscMonitorLogStatus.NoResponse, Guid.NewGuid(), "a.dcm", "spec-1", new DscMonitorDiff[0]);
				provider.AddDscMonitorLog(mended, at.AddMinutes(-5), DscMonitorLogStatus.NoResponse, Guid.NewGuid(), "b.dcm", "spec-1", new DscMonitorDiff[0]);
				provider.AddDscMonitorLog(mended, at, DscMonitorLogStatus.NoDifference, Guid.NewGuid(), "b.dcm", "spec-1", new DscMonitorDiff[0]);
			}

			var data = JsonConvert.DeserializeObject<Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Dashboard.DscMonitorPanel.DscMonitorPanelData>(Seed.PanelData("DscMonitorPanel", "dsc-viewer",
				JsonConvert.SerializeObject(new { deviceGroupId = Guid.Empty, utc = at.AddDays(-1).ToString("o") })));
			Assert.Equal(new[] { failing }, data.Logs.Select(l => l.DeviceId));
			Assert.Equal(0, data.Days);
		}
	}
}
