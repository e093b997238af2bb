using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Agent.Router;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.ApplicationDistribute;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.ApplicationStart;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.ApplicationStop;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.ApplicationUninstall;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.ChangeSmsPassword;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.LicenseDistribute;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl;
using Stubs.DisDevice;
using Xunit;

namespace Agent.Tests
{
	/// <summary>
	/// 038's device-application subtasks run as the task engine runs them (SubtaskFactory by name, the owning
	/// task as TaskBase, the router answering the Manager's device and task API) against the DIS stand-in printer.
	/// </summary>
	public sealed class DamAgentTests : IDisposable
	{
		public class ManagerOfDam : AgentController
		{
			public readonly DeviceDTO Device = new DeviceDTO { DeviceId = Guid.NewGuid(), IPv4Address = IPAddress.Loopback };
			public string TaskContents;
			public readonly List<string> Rescans = new List<string>();
			public DeviceAuthInfoDto Credential;

			[Routable] public DeviceDTO GetDevice(Guid i_id) => i_id == Device.DeviceId ? Device : null;
			[Routable] public CommSettingsDTO GetCommSettings() => new CommSettingsDTO { Timeout = 3000, Retries = 1 };
			[Routable] public string GetTaskConfig(string i_class, Guid i_id, string i_name, string[] i_args) => null;
			[Routable] public TaskInstanceDTO GetTaskInstance(Guid i_id) => new TaskInstanceDTO { Contents = TaskContents };
			[Routable] public ICollection<SubtaskInstanceDTO> GetSubtaskInstancesForBatch(Guid i_id) => new SubtaskInstanceDTO[0];
			[Routable] public void SetDeviceCredential(DeviceAuthInfoDto i_credential) => Credential = i_credential;
			// PrinterScannerTask.ScanOne: the inventory scan the subtasks ask for after a change
			[Routable] public void StartDirect(string i_name, string i_target) => Rescans.Add(i_target);
		}

		/// <summary>The install task with the Manager's storage address (BatchPrepare takes it from the Agent's config).</summary>
		class InstallTask : DamApplicationInstallTask
		{
			public InstallTask(string i_storageUrl) { StorageUrlHttp = i_storageUrl; }
		}

		class LicenseTask : DamLicenseDistributeTask
		{
			public LicenseTask(string i_storageUrl) { StorageUrlHttp = i_storageUrl; }
		}

		const string AppId = "0b9a6f2e-4c11-4b7e-9d55-3f0e2a1c7d01";
		readonly ManagerOfDam m_manager = new ManagerOfDam();
		readonly DisDeviceService m_printer = new DisDeviceService();
		readonly string m_storage = Path.Combine(Path.GetTempPath(), "dam-" + Guid.NewGuid().ToString("N"));

		public DamAgentTests()
		{
			Directory.CreateDirectory(m_storage);
			Routing.Instance.AddController("DeviceAPI", m_manager);
			Routing.Instance.AddController("TaskAPI", m_manager);
			Routing.Instance.AddController("Task", m_manager);
			RouterAPIFacade.Routing = Routing.Instance;
		}

		public void Dispose()
		{
			m_printer.Dispose();
			Directory.Delete(m_storage, true);
		}

		SubtaskResult Run(TaskBase i_task, Type i_subtask, object i_contents)
		{
			typeof(TaskBase).GetProperty("TaskId").SetValue(i_task, Guid.NewGuid().ToString());
			var subtask = new Subtask(i_task.TaskId, m_manager.Device.DeviceId.ToString(), i_subtask.FullName, m_manager.Device.DeviceId.ToString(), i_contents);
			var runner = SubtaskFactory.Create(subtask.Name);
			runner.TaskBase = i_task;
			return runner.Go(subtask);
		}

		static StartStopApplicationDto[] App() =>
			new[] { new StartStopApplicationDto { Id = Guid.Parse(AppId), Versions = new[] { "all" }, Type = ApplicationDto.ApplicationType.Application } };

		ApplicationStatusType Status() => m_printer.Installed.Single().appDevInfo.status;

		[Fact]
		public void InstallDownloadsThePackageAndItsLicenceFromTheStorageOntoTheDevice()
		{
			using (var zip = ZipFile.Open(Path.Combine(m_storage, "app"), ZipArchiveMode.Create))
			using (var manifest = new StreamWriter(zip.CreateEntry("META-INF/MANIFEST.MF").Open()))
				manifest.Write($"Application-Id: {AppId}\nBundle-Name: Scan App\nBundle-Version: 1.2.0\n");
			File.WriteAllText(Path.Combine(m_storage, "lic"), "licence of the scan app");
			var contents = new InstallApplicationsDto { Applications = new[] { new ApplicationDto {
				ApplicationId = Guid.Parse(AppId), Version = "1.2.0", Type = ApplicationDto.ApplicationType.Application,
				LogicalPathOfApp = "app", LogicalPathOfLicense = "lic", NeedStart = true } } };

			var result = Run(new InstallTask(new Uri(m_storage).AbsoluteUri + "/"), typeof(DamApplicationInstallSubtask), contents);

			Assert.Equal(SubtaskResult.StatusCode.Success, result.Status);
			var app = Assert.Single(m_printer.Installed).appDevInfo;
			Assert.Equal(("1.2.0", ApplicationStatusType.Started), (app.version, app.status));
			Assert.Equal("licence of the scan app", m_printer.Licenses[AppId]);
			Assert.Equal(new[] { m_manager.Device.DeviceId.ToString() }, m_manager.Rescans);
		}

		[Fact]
		public void DistributedLicenceReachesTheApplicationOnTheDevice()
		{
			m_printer.Add(AppId, "1.2.0", "Scan App", ApplicationStatusType.Started);
			File.WriteAllText(Path.Combine(m_storage, "lic"), "renewed licence");
			var contents = new DistributeLicensesDto { Licenses = new[] { new LicenseDto {
				FileId = Guid.NewGuid(), ApplicationId = Guid.Parse(AppId), LogicalPath = "lic", Category = LicenseCategory.ApplicationProduct } } };

			var result = Run(new LicenseTask(new Uri(m_storage).AbsoluteUri + "/"), typeof(DamLicenseDistributeSubtask), contents);

			Assert.Equal(SubtaskResult.StatusCode.Success, result.Status);
			Assert.Equal("renewed licence", m_printer.Licenses[AppId]);
		}

		[Fact]
		public void StartAndStopChangeTheApplicationsStateOnTheDevice()
		{
			m_printer.Add(AppId, "1.2.0", "Scan App", ApplicationStatusType.Installed);
			var task = new DamApplicationStartTask { CommSettings = m_manager.GetCommSettings() };

			Assert.Equal(SubtaskResult.StatusCode.Success, Run(task, typeof(DamApplicationStartSubtask), App()).Status);
			Assert.Equal(ApplicationStatusType.Started, Status());

			var stop = new DamApplicationStopTask { CommSettings = m_manager.GetCommSettings() };
			Assert.Equal(SubtaskResult.StatusCode.Success, Run(stop, typeof(DamApplicationStopSubtask), App()).Status);
			Assert.Equal(ApplicationStatusType.Installed, Status());
		}

		[Fact]
		public void UninstallRemovesTheApplicationAndBringsBackItsLicence()
		{
			m_printer.Add(AppId, "1.2.0", "Scan App", ApplicationStatusType.Started);
			m_printer.Licenses[AppId] = "licence of the scan app";
			var task = new DamApplicationUninstallTask { CommSettings = m_manager.GetCommSettings() };

			var result = Run(task, typeof(DamApplicationUninstallSubtask),
				new[] { new InstalledApplicationDto { Id = AppId, Version = "1.2.0", Type = ApplicationDto.ApplicationType.Application } });

			Assert.Equal(SubtaskResult.StatusCode.Success, result.Status);
			Assert.Empty(m_printer.Installed);
			var detail = JsonConvert.DeserializeObject<UninstallApplicationResultDto>(((SubtaskResultDTO)result.Result).Detail);
			Assert.Equal("licence of the scan app", detail.Applications.Single().LicenseContent);
		}

		[Fact]
		public void StoppingAnApplicationTheDeviceDoesNotHoldIsSkipped()
		{
			var task = new DamApplicationStopTask { CommSettings = m_manager.GetCommSettings() };
			var result = Run(task, typeof(DamApplicationStopSubtask), App());

			Assert.Equal(SubtaskResult.StatusCode.PartiallyFailed, result.Status);
			var detail = JsonConvert.DeserializeObject<StopApplicationResultDto>(((SubtaskResultDTO)result.Result).Detail);
			Assert.Equal(DamSubtaskResultError.StartStopAppNotFound, detail.Applications.Single().Message);
		}

		[Fact]
		public void SmsPasswordChangeIsStoredAsTheDevicesCredentialOnceTheDeviceTakesIt()
		{
			m_manager.TaskContents = JsonConvert.SerializeObject(new ChangeSmsPasswordDto { _CurrentPassword = "7654321", _NewPassword = "Sms-Pass-2" });
			var task = new DamChangeSmsPasswordTask();
			task.BatchPrepare(Guid.NewGuid().ToString(), null);

			var result = Run(task, typeof(DamChangeSmsPasswordSubtask), "");

			Assert.Equal(SubtaskResult.StatusCode.Success, result.Status);
			Assert.Equal("Sms-Pass-2", m_printer.SmsPassword);
			Assert.Equal("sms", m_manager.Credential.Protocol);
		}

		[Fact]
		public void SmsPasswordChangeWithAWrongCurrentPasswordFailsAndKeepsTheCredential()
		{
			m_manager.TaskContents = JsonConvert.SerializeObject(new ChangeSmsPasswordDto { _CurrentPassword = "wrong", _NewPassword = "Sms-Pass-2" });
			var task = new DamChangeSmsPasswordTask();
			task.BatchPrepare(Guid.NewGuid().ToString(), null);

			var result = Run(task, typeof(DamChangeSmsPasswordSubtask), "");

			Assert.Equal(SubtaskResult.StatusCode.Failed, result.Status);
			Assert.Equal("7654321", m_printer.SmsPassword);
			Assert.Null(m_manager.Credential);
		}
	}
}
