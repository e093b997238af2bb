using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Agent.Router;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.ApplicationStop;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.ChangeSmsPassword;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using Stubs.DisDevice;
using Xunit;

namespace Agent.Tests
{
	/// <summary>
	/// Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent's device-application subtasks run as the task engine runs them (SubtaskFactory by name, the owning
	/// task as TaskBase, the router answering the Manager's device and task API) against the DIS stand-in printer.
	/// </summary>
	public sealed class DamAgentTests : IDisposable
	{
		public class ManagerOfDam : AgentController
		{
			public readonly DeviceDTO Device = new DeviceDTO { DeviceId = Guid.NewGuid(), IPv4Address = IPAddress.Loopback };
			public string TaskContents;
			public DeviceAuthInfoDto Credential;

			[Routable] public DeviceDTO GetDevice(Guid i_id) => i_id == Device.DeviceId ? Device : null;
			[Routable] public CommSettingsDTO GetCommSettings() => new CommSettingsDTO { Timeout = 3000, Retries = 1 };
			[Routable] public string GetTaskConfig(string i_class, Guid i_id, string i_name, string[] i_args) => null;
			[Routable] public TaskInstanceDTO GetTaskInstance(Guid i_id) => new TaskInstanceDTO { Contents = TaskContents };
			[Routable] public ICollection<SubtaskInstanceDTO> GetSubtaskInstancesForBatch(Guid i_id) => new SubtaskInstanceDTO[0];
			[Routable] public void SetDeviceCredential(DeviceAuthInfoDto i_credential) => Credential = i_credential;
		}

		const string AppId = "0b9a6f2e-4c11-4b7e-9d55-3f0e2a1c7d01";
		readonly ManagerOfDam m_manager = new ManagerOfDam();
		readonly DisDeviceService m_printer = new DisDeviceService("7654321");

		public DamAgentTests()
		{
			Routing.Instance.AddController("DeviceAPI", m_manager);
			Routing.Instance.AddController("TaskAPI", m_manager);
			Routing.Instance.AddController("Task", m_manager);
			RouterAPIFacade.Routing = Routing.Instance;
		}

		public void Dispose()
		{
			m_printer.Dispose();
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
