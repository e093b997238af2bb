using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Manager;
using Scheduler = Selnevel.BRIDEMEX.MC.Scheduler.Scheduler;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Scheduler;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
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

		private static SubtaskInstance AddSubtask(TaskControlProvider provider, TaskInstance instance)
		{
			return provider.AddSubtaskInstance(new SubtaskInstance { InstanceId = instance.InstanceId, AgentId = Guid.NewGuid(), DeviceId = Guid.NewGuid(), Status = TaskStatus.WAITING });
		}

		private static TaskStatus SubtaskStatus(SubtaskInstance s)
		{
			using (var provider = new TaskControlProvider()) return provider.GetSubtaskInstance(s.InstanceId, s.AgentId, s.DeviceId).Status;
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
				var device = PrinterPluginTests.AddPrinter("cleaned", "127.0.0.31");
				using (var node = new NodeProvider())
					foreach (var days in new[] { -200, -1 })
						node.AddDeviceStatus(new DeviceStatus(device, DateTime.UtcNow.AddDays(days)));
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
				// The built-in data cleaner (from the schema) was due as well and is booked for its next daily run.
				Assert.InRange(provider.GetTasks("DataCleaner").Single(t => t.TaskId != task.TaskId).NextDate.Value, booked, booked.AddDays(1));
				// DataCleanerTaskRunner runs every data cleaner; the task log and status cleaners drop what is older than 100 days.
				Func<int> statuses = () => { using (var node = new NodeProvider()) return node.GetDeviceStatuses(device).Count(); };
				Until(() => Instance(old.InstanceId) == null && statuses() == 1);
				Assert.Null(Instance(old.InstanceId));
				Assert.NotNull(Instance(young.InstanceId));
				Assert.Equal(1, statuses());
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
	
		[Fact]
		public void SchedulerTimesOutInstancesAfterThreeHoursAndCancelsQueuedStarts()
		{
			SubtaskInstance stale, fresh, canceled;
			TaskInstance staleInstance;
			using (var provider = new TaskControlProvider())
			{
				staleInstance = AddInstance(provider, TaskStatus.WAITING, DateTime.UtcNow.AddHours(-4));
				stale = AddSubtask(provider, staleInstance);
				fresh = AddSubtask(provider, AddInstance(provider, TaskStatus.WAITING, DateTime.UtcNow.AddHours(-2)));
				canceled = AddSubtask(provider, AddInstance(provider, TaskStatus.WAITING, DateTime.UtcNow));
				var id = "\"" + canceled.InstanceId + "\"";
				provider.AddAgentNotification(new AgentNotification { AgentId = canceled.AgentId, ObserverClass = "Task", Operation = "Start", Arguments = new[] { "\"Test\"", id } });
				provider.AddAgentNotification(new AgentNotification { AgentId = canceled.AgentId, ObserverClass = "Task", Operation = "Cancel", Arguments = new[] { id } });
			}
			using (new Scheduler(1))
				// The scheduler ends the instance after it times out its subtasks.
				Until(() => Instance(staleInstance.InstanceId).EndedDate != null && SubtaskStatus(canceled) == TaskStatus.CANCELED);

			Assert.Equal(TaskStatus.TIMEOUT, SubtaskStatus(stale));
			Assert.NotNull(Instance(staleInstance.InstanceId).EndedDate);
			Assert.Equal(TaskStatus.WAITING, SubtaskStatus(fresh));
			Assert.Equal(TaskStatus.CANCELED, SubtaskStatus(canceled));
			using (var provider = new TaskControlProvider())
				Assert.DoesNotContain(provider.GetAgentNotifications(), n => n.AgentId == canceled.AgentId);
		}

		[Fact]
		public void SchedulerTimeoutCheckRunsAgainAfterACheckThrows()
		{
			// A target-zone run booked at 02:30 in its targets' latest zone is checked in the agents' earliest zone,
			// here Los Angeles, which has no 02:30 on its spring-forward day: the check throws on that instance.
			Agent pacific;
			using (var node = new NodeProvider())
				pacific = node.AddAgent(new Agent { AgentId = Guid.NewGuid(), Name = "pacific", IPAddress = IPAddress.Loopback, HttpPort = 1, HttpsPort = 1,
					Timezone = TimeZoneInfo.FindSystemTimeZoneById("America/Los_Angeles"), CreationDate = DateTime.UtcNow, IPv4Addresses = new List<long>() });
			TaskInstance gap, first;
			SubtaskInstance later;
			using (var provider = new TaskControlProvider())
			{
				gap = provider.AddTaskInstance(new TaskInstance { TaskId = Guid.NewGuid(), OwnerClass = "Test", Name = "t", Target = ScheduledTask.TaskTarget.Agent,
					UseTargetTZ = true, LocalDate = new DateTime(2026, 3, 8, 2, 30, 0), Status = TaskStatus.WAITING, CreatedDate = DateTime.UtcNow.AddHours(-5) });
				first = AddInstance(provider, TaskStatus.WAITING, DateTime.UtcNow.AddHours(-4));
				AddSubtask(provider, first);
			}
			try
			{
				using (new Scheduler(1))
				{
					// The first check times out the newer instance, then throws on the older one.
					Until(() => Instance(first.InstanceId).EndedDate != null);
					Assert.NotNull(Instance(first.InstanceId).EndedDate);
					using (var provider = new TaskControlProvider())
						later = AddSubtask(provider, AddInstance(provider, TaskStatus.WAITING, DateTime.UtcNow.AddHours(-4)));
					Until(() => SubtaskStatus(later) == TaskStatus.TIMEOUT);
				}
				Assert.Equal(TaskStatus.TIMEOUT, SubtaskStatus(later));
			}
			finally
			{
				using (var provider = new TaskControlProvider())
					provider.TaskEnded(gap.InstanceId, TaskStatus.CANCELED, null);
				using (var node = new NodeProvider())
					node.DeleteAgent(pacific.AgentId);
			}
		}
	}
}
