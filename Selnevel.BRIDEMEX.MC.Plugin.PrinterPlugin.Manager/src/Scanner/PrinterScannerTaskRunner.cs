/*
 * Starts printer scans on agents. GoAsync checks that a scheduled task belongs to the
 * PrinterScanner owner. It then tells each active agent that has devices assigned to start the
 * task, and does this on a background task. When a discovery run ends, OnEndDiscovery starts a
 * one-off task whose name contains "now". OnEndDirectDiscovery registers a direct subtask for a
 * single device and tells that device's agent to run it.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using NLog;
using System.Collections.Generic;

using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Discovery;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Scanner
{
	public class PrinterScannerTaskRunner : TaskRunner, IEndPrinterDiscovery
	{
		private static Logger s_logger = LogManager.GetCurrentClassLogger();

		private const string OWNER_CLASS = "PrinterScanner";


        #region Inherited TaskRunner methods

		/// <summary>
		/// Asynchronously execute the task.
		/// </summary>
		/// <param name="i_task"></param>
		/// <exception cref="InvalidOperationException"></exception>
		public override void GoAsync(ScheduledTask i_task)
		{
			// A task from another owner is rejected before any work is queued.
			if (i_task.OwnerClass != OWNER_CLASS)
			{
				throw new InvalidOperationException();
			}

			// GoAsync returns as soon as the work is queued, so exceptions thrown inside Go do not
			// reach the caller.
			System.Threading.Tasks.Task.Factory.StartNew(() =>
			{
				Go(i_task);
			});
		}

		/// <summary>
		/// Execute the task.
		/// </summary>
		/// <param name="i_task"></param>
		private static void Go(ScheduledTask i_task)
		{
			s_logger.Info("start printer scan task: {0}", i_task.TaskId);

			using (var tcprovider = new TaskControlProvider())
			using (var provider = new NodeProvider())
			{
				List<Guid> agents = new List<Guid>();
				// Agents with no assigned devices are skipped: of three active agents where one
				// has no devices, only two are notified.
				foreach (Guid id in provider.GetAgents().Where(a => a.State == AgentDTO.AgentState.ACTIVE).Select(a => a.AgentId).ToList())
				{
					if (provider.GetDevicesAsssignedToAgent(id).Any())
						agents.Add(id);
				}

				// Both arguments are JSON-encoded strings, with the owner class first and the task
				// ID second.
				tcprovider.AddAgentNotifications(agents,
				                                 "Task",
				                                 "Start",
				                                 JsonConvert.SerializeObject(i_task.OwnerClass),
				                                 JsonConvert.SerializeObject(i_task.TaskId));
			}
		}

		public void OnEndDiscovery()
		{
			ScheduledTask task = null;
			using (var tcprovider = new TaskControlProvider())
			{
				// Picks the first non-recurring task, meaning one with no schedule or no
				// recurrence, whose name contains "now" by a case-sensitive match.
				task = tcprovider.GetTasks(OWNER_CLASS).FirstOrDefault(t => t.Schedule?.Recurrence == null && t.Name.Contains("now"));
			}

			if (task != null)
			{
				s_logger.Info("run printer scanner task after printer discovery task.");
				this.GoAsync(task);
			}
		}

		public void OnEndDirectDiscovery(Guid deviceId)
		{
			DeviceBase device;
			Agent agent;
			using (var provider = new NodeProvider())
			{
				device = provider.GetDevice(deviceId);
				agent = device != null ? provider.GetAgent(device.AgentId) : null;
			}

			// Nothing happens when the device or its agent is not found.
			if (device != null && agent != null)
			{
				DirectSubtaskInstance subtask = null;
				using (var oTcProvider = new TaskControlProvider())
				{
					subtask = oTcProvider.AddDirectSubtaskInstance(new DirectSubtaskInstance
					{
						AgentId = device.AgentId,
						DeviceId = device.DeviceId,
						InstanceId = Guid.NewGuid(),
						OwnerClass = OWNER_CLASS,
						Status = SubtaskInstanceDTO.TaskStatus.NEW,
						Contents = null,
					});
				}

				// The instance ID sent is the one returned by AddDirectSubtaskInstance, which ties
				// the agent's request to the stored subtask.
				AgentNotification notification = new AgentNotification()
				{
					AgentId = device.AgentId,
					ObserverClass = "Task",
					Operation = "StartDirect",
					Arguments = new string[]{
						JsonConvert.SerializeObject(OWNER_CLASS),
						JsonConvert.SerializeObject(subtask.InstanceId.ToString())
					},
				};

				Selnevel.BRIDEMEX.MC.Scheduler.Scheduler.SendAgentNotification(agent, notification);
			}
		}
        #endregion
    }
}
