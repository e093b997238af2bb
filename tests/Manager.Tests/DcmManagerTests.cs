using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DscMonitor;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.GetCerfiticates;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.GetCertificates;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DscMonitor;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.AbilityAcquire;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DistributeCertificates;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DistributeCertificates;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using System.Threading;
using System;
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
			var device = PrinterPluginTests.AddPrinter("dcm-monitored", "127.0.0.41");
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

		/// <summary>The device's certificates as the agent's GetCertificates subtask reports them.</summary>
		internal static void ReadCertificates(Guid device, params byte[][] certs)
		{
			new GetCertificatesSubtaskHooker().Hook(new SubtaskInstanceDTO { DeviceId = device, Status = SubtaskInstanceDTO.TaskStatus.COMPLETED,
				Result = JsonConvert.SerializeObject(new SubtaskResultDTO { Detail = JsonConvert.SerializeObject(new GetCertificatesSubtaskResultDto { Certs = certs, Keys = new byte[0][] }) }) });
		}

		/// <summary>A certificate the device no longer holds leaves its list when its certificates are read again.</summary>
		[Fact]
		public void CertificateNoLongerReadFromADeviceLeavesItsList()
		{
			var device = PrinterPluginTests.AddPrinter("dcm-certs", "127.0.0.42");
			ReadCertificates(device, DcmTestData.Der);
			ReadCertificates(device);
			using (var provider = new PrinterDcmProvider())
				Assert.Empty(provider.GetCertsInDevice(device, null));
		}

		[Fact]
		public void RepeatedUnchangedDscMonitorResultKeepsOneLog()
		{
			var device = PrinterPluginTests.AddPrinter("dcm-dsc-same", "127.0.0.44");
			var dcmId = Guid.NewGuid();
			Func<SubtaskInstanceDTO> run = () => new DscMonitorSubtaskHooker().Hook(new SubtaskInstanceDTO { DeviceId = device, Status = SubtaskInstanceDTO.TaskStatus.COMPLETED,
				EndedDate = DateTime.UtcNow, Result = JsonConvert.SerializeObject(new SubtaskResultDTO { Detail = JsonConvert.SerializeObject(new DscMonitorSubtaskResultDto {
					Results = new[] { new DscMonitorResult { DcmId = dcmId, Filename = "m.dcm", DeviceSpecId = "spec-1", Status = DscMonitorLogStatus.NoDifference, Diffs = new DscMonitorDiff[0] } } }) }) });

			run();
			run();
			using (var provider = new PrinterDcmProvider())
				Assert.Equal(DscMonitorLogStatus.NoDifference, Assert.Single(provider.GetDscMonitorLogs(device, null)).Status);
		}

		/// <summary>A removal of a certificate goes only to the certificate-capable devices holding it.</summary>
		[Fact]
		public void CertificateRemovalTaskGoesToTheDevicesHoldingIt()
		{
			var device = PrinterPluginTests.AddPrinter("dcm-cert-holder", "127.0.0.45");
			var other = PrinterPluginTests.AddPrinter("dcm-cert-none", "127.0.0.46");
			Seed.ActiveAgent("dcm-agent", "127.0.0.45", "127.0.0.46");
			foreach (var id in new[] { device, other })
				new DcmAbilityAcquireSubtaskHooker().Hook(new SubtaskInstanceDTO { DeviceId = id, Status = SubtaskInstanceDTO.TaskStatus.COMPLETED, Result = JsonConvert.SerializeObject(new SubtaskResultDTO {
					Detail = JsonConvert.SerializeObject(new DcmAbilityAcquireResultDto { Support = true, CertificateSupport = true, Type = DevicePlatform.NADA_XPT }) }) });
			ReadCertificates(device, DcmTestData.Der);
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
			Assert.Equal(device, Assert.Single(subtasks).DeviceId);
			// The device read again without it, as after the removal.
			ReadCertificates(device);
		}

		/// <summary>
		/// The DSC monitor panel (dashboard data DscMonitorPanel): the devices of the user's region whose latest monitor log is a failure.
		/// </summary>
		[Fact]
		public void DscMonitorPanelListsTheDevicesWhoseLatestLogFailed()
		{
			var failing = PrinterPluginTests.AddPrinter("dsc-failing", "127.0.49.1");
			var mended = PrinterPluginTests.AddPrinter("dsc-mended", "127.0.49.2");
			Seed.RegionAndUser("DSC floor", "127.0.49", "dsc-viewer");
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
