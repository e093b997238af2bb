using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;
using TaskStatus = Selnevel.BRIDEMEX.MC.DTO.MA.SubtaskInstanceDTO.TaskStatus;

namespace Manager.Tests
{
	/// <summary>The test's own hooker: found by name ("Mark") as the program finds the plugins' hookers.</summary>
	public class MarkSubtaskHooker : SubtaskHooker
	{
		public override SubtaskInstanceDTO Hook(SubtaskInstanceDTO i_in)
		{
			i_in.Result = "hooked:" + i_in.Result;
			return i_in;
		}
	}

	public class TaskControlTests
	{
		private static TaskInstance AddInstance(TaskControlProvider provider, TaskStatus status, DateTime created)
		{
			return provider.AddTaskInstance(new TaskInstance { TaskId = Guid.NewGuid(), OwnerClass = "Test", Name = "t",
				Target = ScheduledTask.TaskTarget.Device, UseTargetTZ = false, Status = status, CreatedDate = created });
		}

		private static TaskInstance Instance(Guid id)
		{
			using (var provider = new TaskControlProvider()) return provider.GetTaskInstance(id);
		}

		private static void Until(Func<bool> done)
		{
			for (var i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
		}

		[Fact]
		public void DueTaskStartsThroughItsRunnerAndIsBookedForTheNextRun()
		{
			using (var provider = new TaskControlProvider())
			{
				var old = AddInstance(provider, TaskStatus.COMPLETED, DateTime.UtcNow.AddDays(-200));
				var young = AddInstance(provider, TaskStatus.COMPLETED, DateTime.UtcNow.AddDays(-1));
				var task = provider.AddTask(new ScheduledTask { OwnerClass = "DataCleaner", Name = "clean",
					Target = ScheduledTask.TaskTarget.Manager, UseTargetTZ = false, Schedule = new TaskSchedule {
						StartDate = DateTime.SpecifyKind(DateTime.UtcNow.Date.AddDays(-2), DateTimeKind.Unspecified),
						Timezone = TimeZoneInfo.Utc,
						Recurrence = new Recurrence { Frequency = Recurrence.RecurrenceFrequency.Hour, Interval = 1 } } });
				var booked = provider.SetTaskTargets(task.TaskId, new Dictionary<TaskTargetNode.TargetType, ICollection<Guid>>()).NextDate.Value;
				Assert.InRange(booked, DateTime.UtcNow, DateTime.UtcNow.AddHours(1));

				provider.RunOnTimeTasks(booked.AddMinutes(-1));
				Assert.Equal(booked, provider.GetTask(task.TaskId).NextDate);

				provider.RunOnTimeTasks(booked);
				Assert.Equal(booked.AddHours(1), provider.GetTask(task.TaskId).NextDate);
				// DataCleanerTaskRunner runs every data cleaner; the task log cleaner drops instances older than 100 days.
				Until(() => Instance(old.InstanceId) == null);
				Assert.Null(Instance(old.InstanceId));
				Assert.NotNull(Instance(young.InstanceId));
			}
		}

		[Fact]
		public void OnlyWaitingOrNewInstancesAreMarkedCanceling()
		{
			using (var provider = new TaskControlProvider())
			{
				var waiting = AddInstance(provider, TaskStatus.WAITING, DateTime.UtcNow);
				var done = AddInstance(provider, TaskStatus.COMPLETED, DateTime.UtcNow);
				provider.MarkTaskCanceling(waiting.InstanceId);
				provider.MarkTaskCanceling(done.InstanceId);
				Assert.Equal(TaskStatus.CANCELING, provider.GetTaskInstance(waiting.InstanceId).Status);
				Assert.Equal(TaskStatus.COMPLETED, provider.GetTaskInstance(done.InstanceId).Status);
			}
		}

		[Fact]
		public void SubtaskResultGoesThroughItsHookerAndEndsTheTask()
		{
			using (var provider = new TaskControlProvider())
			{
				var instance = AddInstance(provider, TaskStatus.WAITING, DateTime.UtcNow);
				Guid agent = Guid.NewGuid(), dev1 = Guid.NewGuid(), dev2 = Guid.NewGuid();
				foreach (var dev in new[] { dev1, dev2 })
					provider.AddSubtaskInstance(new SubtaskInstance { InstanceId = instance.InstanceId, AgentId = agent, DeviceId = dev, Status = TaskStatus.WAITING });

				foreach (var r in new[] { (dev1, TaskStatus.COMPLETED_FAILED), (dev2, TaskStatus.COMPLETED) })
				{
					var hooked = TaskControlProvider.HookSubtaskInstanceResult(new SubtaskInstanceDTO {
						InstanceId = instance.InstanceId, AgentId = agent, DeviceId = r.Item1, Status = r.Item2, Result = "r", Hooker = "Mark" });
					provider.UpdateSubtaskInstance(hooked);
					Assert.Equal(r.Item1 == dev1, provider.GetTaskInstance(instance.InstanceId).EndedDate == null);
				}

				Assert.Equal("hooked:r", provider.GetSubtaskInstance(instance.InstanceId, agent, dev1).Result);
				var ended = provider.GetTaskInstance(instance.InstanceId);
				Assert.Equal(TaskStatus.COMPLETED_FAILED, ended.Status);
			}
		}
	}
}
