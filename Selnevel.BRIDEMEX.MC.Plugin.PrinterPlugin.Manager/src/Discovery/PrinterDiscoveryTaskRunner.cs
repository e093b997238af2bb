/*
 * Starts a scheduled printer discovery and cleans up after it. GoAsync checks the owner class and
 * runs Go on a background task. Go creates one task instance, a subtask for each target agent
 * (real work for active agents, already-cancelled entries for the rest) and a start notification
 * for each active agent. When the instance ends, OnEndTask runs every registered end-of-discovery
 * plugin if the task contents ask for it, then deletes the per-agent temporary counters that the
 * subtask hooker accumulated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.Model;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using NLog;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Selnevel.BRIDEMEX.MC.Commons.Flagger;
using Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Discovery
{
    public class PrinterDiscoveryTaskRunner : TaskRunner
    {
        /// <summary>
        /// Accepts only tasks owned by "PrinterDiscovery" and throws otherwise. Go runs without
        /// being awaited and its task is not kept, so the caller returns at once and never sees
        /// exceptions that escape Go.
        /// </summary>
        public override void GoAsync(ScheduledTask i_task)
        {
            if (i_task.OwnerClass != "PrinterDiscovery")
            {
                throw new InvalidOperationException();
            }

            Task.Factory.StartNew(() => Go(i_task));
        }

        private static void Go(ScheduledTask i_task)
        {
            s_logger.Info("start printer discovery task: {0}", i_task.TaskId);

            using (var taskControl = new TaskControlProvider())
            using (var nodeProvider = new NodeProvider())
            {
                List<Agent> agents;

                // if specified the target regions, choose target agents
                agents = taskControl.GetTaskTargetAgents(i_task.TaskId).ToList();
                // A deferred query over the agents list, evaluated again each time it is
                // enumerated below.
                var activeAgents = agents.Where(a => a.State == AgentDTO.AgentState.ACTIVE);

                // if no active agent, then don't execute this task
                var taskInstance = i_task.CreateTaskInstance("*");
                if (i_task.AnyRegion)
                {
                    taskInstance.Regions = "*";
                }
                else
                {
                    // Otherwise Regions holds the task's region ids joined by commas; ids 1 and 2
                    // give "1,2".
                    taskInstance.Regions = string.Join(",", taskControl.GetTaskRegionIds(i_task.TaskId));
                }
                // All is also true for an empty list, so a task with no target agents takes this
                // path too. The instance is stored as RUNNING with the NoTargetAgent message, then
                // ended as CANCELED with the same message, and no subtasks or notifications are
                // created.
                if (agents.All(a => a.State != AgentDTO.AgentState.ACTIVE))
                {
                    s_logger.Warn("can not start task since no agents actived", i_task.TaskId, taskInstance.InstanceId);
                    taskInstance.Status = SubtaskInstanceDTO.TaskStatus.RUNNING;
                    taskInstance.Result = ScheduleTaskErrMsg.NoTargetAgent;
                    taskInstance.EndedDate = null;
                    taskControl.AddTaskInstance(taskInstance);
                    taskControl.TaskEnded(taskInstance.InstanceId, SubtaskInstanceDTO.TaskStatus.CANCELED, ScheduleTaskErrMsg.NoTargetAgent);
                    return;
                }

                // add discovery task
                s_logger.Info("add printer discovery task instance: scheduledTask={0}, tasInstace={1}", i_task.TaskId, taskInstance.InstanceId);
                taskControl.AddTaskInstance(taskInstance);

                try
                {

                // add subtasks and notifications of active agents
                foreach (var agent in activeAgents)
                {
                    // Each active agent's subtask carries that agent's own printer discovery
                    // settings as its contents.
                    string contents = nodeProvider.GetDiscoverySettings(agent.AgentId, typeof(Printer).Name);
                    var subtask = new SubtaskInstance
                    {
                        AgentId = agent.AgentId,
                        InstanceId = taskInstance.InstanceId,
                        Contents = contents
                    };

                    s_logger.Info("add printer discovery subtask: taskInstance={0}, subtask={1}", subtask.InstanceId, subtask.AgentId);
                    taskControl.AddSubtaskInstance(subtask);
                }

                // add subtasks for deactivate agents
                foreach (var agent in agents.Where(a => a.State != AgentDTO.AgentState.ACTIVE))
                {
                    // Inactive agents still get a subtask, already ended and CANCELED, so the
                    // instance lists every target agent.
                    var subtask = new SubtaskInstance
                    {
                        AgentId = agent.AgentId,
                        InstanceId = taskInstance.InstanceId,
                        EndedDate = DateTime.UtcNow,
                        Status = SubtaskInstanceDTO.TaskStatus.CANCELED
                    };

                    s_logger.Info("add printer discovery subtask: taskInstance={0}, subtask={1}", subtask.InstanceId, subtask.AgentId);
                    taskControl.AddSubtaskInstance(subtask);
                }

                foreach (var agentId in activeAgents.Select(a => a.AgentId))
                {
                    // The arguments are JSON-encoded strings: the owner class first, then the
                    // instance id.
                    var notification = new AgentNotification
                    {
                        AgentId = agentId,
                        ObserverClass = "Task",
                        Operation = "Start",
                        Arguments = new string[] {
                                Newtonsoft.Json.JsonConvert.SerializeObject(taskInstance.OwnerClass),
                                Newtonsoft.Json.JsonConvert.SerializeObject(taskInstance.InstanceId.ToString())
                          }
                    };

                    s_logger.Info("add printer discovery agent notification: agent={0}, taskInstance={1}", notification.AgentId, notification.Arguments[1]);
                    taskControl.AddAgentNotification(notification);
                }
                }
                catch (Exception ex)
                {
                    s_logger.Error(ex, "printer discovery task failed: scheduledTask={0}, taskInstance={1}", i_task.TaskId, taskInstance.InstanceId);
                    // Subtasks and notifications added before the failure stay stored; the
                    // instance is ended as CANCELED with whatever Result it holds.
                    taskControl.TaskEnded(taskInstance.InstanceId, SubtaskInstanceDTO.TaskStatus.CANCELED, taskInstance.Result);
                }
            }
        }

        /// <summary>
        /// Post processes run only when the instance exists, its contents are not blank and
        /// deserialize, and RunPostProcs is true. Each early return also skips the counter deletion
        /// at the end, which leaves those entries to expire.
        /// </summary>
        public override void OnEndTask(Guid instanceId)
        {
            using (var taskControl = new TaskControlProvider())
            {
                var taskInstance = taskControl.GetTaskInstance(instanceId);
                if (taskInstance == null || string.IsNullOrWhiteSpace(taskInstance.Contents))
                {
                    return;
                }

                try
                {
                    var contents = Newtonsoft.Json.JsonConvert.DeserializeObject<PrinterDiscoveryTaskContents>(taskInstance.Contents);
                    if (!contents.RunPostProcs)
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    s_logger.Error(ex, "JSON deserialize error from {0}", taskInstance.Contents);
                    return;
                }
            }

            s_logger.Info("Run post processes after printer discovery.");
            foreach (var proc in s_onEndDiscoveryFactory.Names.Select(n => s_onEndDiscoveryFactory.Create(n)))
            {
                // Each plugin runs in its own try block, so one failure stops neither the others
                // nor the cleanup below.
                try
                {
                    proc.OnEndDiscovery();
                }
                catch (Exception ex)
                {
                    s_logger.Error(ex, "exception thrown in {0}.OnEndDiscovery", proc.GetType().FullName);
                }
            }

            using (var taskControl = new TaskControlProvider())
            using (var localConfigProvider = new LocalConfigProvider())
            {
                var subtaskInstances = taskControl.GetSubtaskInstances(instanceId);
                foreach (var subtask in subtaskInstances)
                {
                    // Uses the same key format as the hooker's UpdateTempCounts, with one entry
                    // per agent that had a subtask, cancelled ones included.
                    localConfigProvider.DeleteTempStorage($"PrinterDiscoveryTask_{instanceId}_{subtask.AgentId}");
                }
            }
        }

        private static NLog.Logger s_logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Supplies the plugins run in OnEndTask; Create is called for each registered name on
        /// every run.
        /// </summary>
        private static InstanceFactory<IEndPrinterDiscovery> s_onEndDiscoveryFactory = new InstanceFactory<IEndPrinterDiscovery>();

    }
}
