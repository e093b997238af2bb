/*
 * Turns a scheduled task into a stored task instance with one subtask instance per target device,
 * then starts it on the agents. GoAsync checks the owner class and runs Go in the background. Go
 * stores a WAITING instance, checks for active agents, then collects target devices through
 * overridable hooks and filters them by region. It writes the subtasks in chunks, marks the
 * instance RUNNING and queues a Start notification for the agents. Each early exit ends the
 * instance as CANCELED with a key from ScheduleTaskErrMsg, and a CANCELING status in the store is
 * checked twice during the run.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.DBModel;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.ManagerCore;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Newtonsoft.Json;
using NLog;
using NLog.Config;
using NLog.Layouts;
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons;
using System.Threading.Tasks;

namespace Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner
{
    /// <summary>
    /// Each value is a localization key of the form namespace:key, and it is stored as the
    /// instance's end message or inside a subtask's error result.
    /// </summary>
    public static class ScheduleTaskErrMsg
    {
        public static string NoActiveAgent { get { return "base:schedule.task.error.no.actived.agent"; } }
        public static string TaskContentValidation { get { return "base:schedule.task.error.content.validation"; } }
        public static string NoTargetDevice { get { return "base:schedule.task.error.no.target.device"; } }
        public static string NoTargetAgent { get { return "base:schedule.task.error.no.target.agent"; } }
        public static string NoDeviceInAgent { get { return "base:schedule.task.error.no.device.in.agent"; } }
        public static string Others { get { return "base:schedule.task.error.others"; } }
        public static string Canceled { get { return "base:tasklog.status.Canceled"; } }
    }

    public static class SubtaskErrMsg
    {
        public static string DeviceNotInAgent { get { return "base:subtask.error.device.not.in.any.agent"; } }
    }

    public abstract class ScheduleTaskRunner : TaskRunner
    {
        protected NLog.Logger Logger { get; } = LogManager.GetCurrentClassLogger();

        protected abstract string GetOwnerKlass();

        /// <summary>
        /// Go sets this first, and the default GetTargetDevices and GetSubtaskContent read it, so
        /// those hooks depend on Go having started.
        /// </summary>
        public ScheduledTask ScheduledTask { get; internal set; }

        public override void GoAsync(ScheduledTask i_task)
        {
            // A runner accepts only tasks whose OwnerClass equals its own key, and a mismatch
            // throws to the caller before any background work starts.
            if (i_task.OwnerClass != GetOwnerKlass())
                throw new InvalidOperationException();
            // The started Task is not kept, so an exception that escapes Go is not seen by the
            // caller of GoAsync.
            Task.Factory.StartNew(() => Go(i_task));
        }

        private void Go(ScheduledTask i_task)
        {
            this.ScheduledTask = i_task;
            Logger.Info("start {0}. Id: {1}", GetOwnerKlass(), i_task.TaskId);
            IEnumerable<Guid> agentIds;
            IEnumerable<Guid> regionIds;
            TaskInstance instance;
            // The instance is stored as WAITING before any check, so every cancel path below has a
            // stored instance to end.
            using (var provider = new TaskControlProvider())
            {
                regionIds = provider.GetTaskRegionIds(i_task.TaskId);
                instance = i_task.CreateTaskInstance(RegionUtils.GetRegionsStr(regionIds, i_task.AnyRegion));
                instance.Status = SubtaskInstanceDTO.TaskStatus.WAITING;
                provider.AddTaskInstance(instance);
            }

            using (var nodeProvider = new NodeProvider())
            {
                // ToArray runs the query while the provider is still open, giving a snapshot of
                // the agents that are active at the start.
                agentIds =
                    nodeProvider.GetAgents()
                        .Where(a => a.State == AgentDTO.AgentState.ACTIVE)
                        .Select(a => a.AgentId)
                        .ToArray();
            }
            if (!agentIds.Any())
            {
                Logger.Info("can not start task since no agents actived : scheduledTask={0}", i_task.TaskId);
                CancelTask(instance, ScheduleTaskErrMsg.NoActiveAgent);
                return;
            }

            List<DeviceBase> allDevices;
            try
            {
                // A ScheduleTaskValidateException thrown from validation or from GetTargetDevices
                // cancels the instance with the content-validation key.
                ValidateTaskContents();
                // A null result from GetTargetDevices becomes an empty list, and devices that
                // repeat a device id are reduced first.
                allDevices =
                    GetTargetDevices()?.DistinctByDeviceId()
                                       ?.ToList() ??
                                       new List<DeviceBase>();

                // For a region-bound task only devices whose RegionId is among the task's regions
                // remain, and no regions at all means no devices; with regions {A}, a device in A
                // stays and one in B is dropped.
                if (!i_task.AnyRegion)
                {
                    if (regionIds == null || !regionIds.Any())
                        allDevices = new List<DeviceBase>();
                    else allDevices = allDevices?.Where(d => regionIds.Contains(d.RegionId)).ToList() ?? new List<DeviceBase>();
                }
            }
            catch (ScheduleTaskValidateException ex)
            {
                Logger.Error(ex, "can not start task since validate failed");
                Logger.Debug(ex.StackTrace);
                CancelTask(instance, ScheduleTaskErrMsg.TaskContentValidation);
                return;
            }
            catch (Exception ex)
            {
                allDevices = new List<DeviceBase>();
                Logger.Error(ex);
            }

            if (!allDevices.Any())
            {
                Logger.Info("can not start task since no target devices : scheduledTask={0}", i_task.TaskId);
                CancelTask(instance, ScheduleTaskErrMsg.NoTargetDevice);
                return;
            }

            // If the devices yield no agent ids at all, the NoDeviceInAgent cancel follows.
            IEnumerable<Guid> allAgentIds = allDevices.SelectAgentIds().ToList();

            if (!allAgentIds.Any())
            {
                Logger.Info("can not start task since no devices in the agents : scheduledTask={0}", i_task.TaskId);
                CancelTask(instance, ScheduleTaskErrMsg.NoDeviceInAgent);
                return;
            }

            // Devices exist, but none of their agents were in the active snapshot taken at the
            // start.
            if (!allAgentIds.Intersect(agentIds).Any())
            {
                Logger.Info("can not start task since no agents actived : scheduledTask={0}", i_task.TaskId);
                CancelTask(instance, ScheduleTaskErrMsg.NoActiveAgent);
                return;
            }

            // Holds each agent's current state, fetched again one by one; Dictionary.Add needs
            // every id from allAgentIds to be distinct.
            Dictionary<Guid, AgentDTO.AgentState> dictAgentIdState = new Dictionary<Guid, AgentDTO.AgentState>();

            using (var nodeProvider = new NodeProvider())
            {
                allAgentIds.ToList().ForEach(id =>
                {
                    Agent wAgent = nodeProvider.GetAgent(id);
                    dictAgentIdState.Add(wAgent.AgentId, wAgent.State);
                });
            }

            try
            {
                var instances = new List<SubtaskInstance>();
                foreach (var device in allDevices)
                {
                    // Devices with an empty agent id are skipped only when a subclass returns
                    // false from NeedSubInstanceWhenNoAgent; by default they get a subtask that is
                    // canceled at once below.
                    if (!NeedSubInstanceWhenNoAgent() && device.AgentId == Guid.Empty)
                        continue;
                    SubtaskInstance sub = new SubtaskInstance
                    {
                        InstanceId = instance.InstanceId,
                        AgentId = device.AgentId,
                        DeviceId = device.DeviceId,
                        Contents = GetSubtaskContent(device.DeviceId)
                    };
                    AgentDTO.AgentState wAgentState;
                    // When the agent is known but no longer ACTIVE, the subtask is still stored,
                    // already CANCELED with an end time, so the device shows up in the log instead
                    // of being dropped.
                    if (dictAgentIdState.TryGetValue(device.AgentId, out wAgentState) && !wAgentState.Equals(AgentDTO.AgentState.ACTIVE))
                    {
                        Logger.Info("can not start task since no agents actived : scheduledTask={0}", i_task.TaskId);
                        sub.Status = SubtaskInstanceDTO.TaskStatus.CANCELED;
                        sub.Result = GenerateSubtaskResult(
                            SubtaskInstanceDTO.TaskStatus.CANCELED.ToString(),
                            ScheduleTaskErrMsg.NoActiveAgent);
                        sub.EndedDate = DateTime.UtcNow;
                    }

                    // This check runs after the agent-state check, so on a device that meets both
                    // conditions this status and result are the ones kept.
                    if (device.AgentId == Guid.Empty)
                    {
                        Logger.Info("can not start sub task since the device's agent id is invalid : scheduledTask={0}", i_task.TaskId);
                        sub.Status = SubtaskInstanceDTO.TaskStatus.CANCELED;
                        sub.Result = GenerateSubtaskResult(
                            SubtaskInstanceDTO.TaskStatus.CANCELED.ToString(),
                            SubtaskErrMsg.DeviceNotInAgent);
                        sub.EndedDate = DateTime.UtcNow;

                    }

                    instances.Add(sub);
                }
                int count = allDevices.Count;
                allDevices.RemoveRange(0, count);
                allDevices = null;

                using (var taskProvider = new TaskControlProvider())
                {
                    // The instance is read again because its stored status may have changed to
                    // CANCELING while subtasks were built; in that case no subtask is written and
                    // the instance ends CANCELED.
                    instance = taskProvider.GetTaskInstance(instance.InstanceId);
                }
                if (instance.Status == SubtaskInstanceDTO.TaskStatus.CANCELING)
                {
                    count = instances.Count;
                    instances.RemoveRange(0, count);
                    instances = null;
                    CancelTask(instance, ScheduleTaskErrMsg.Canceled);
                    GoFinished();
                    return;
                }

                // Each part produced by SliceIntoChunk(100) is written in one bulk call with its
                // own provider.
                foreach (var part in instances.SliceIntoChunk(100))
                {
                    using (var taskProvider = new TaskControlProvider())
                    {
                        taskProvider.BulkAddSubtaskInstances(part);
                    }
                }
                count = instances.Count;
                instances.RemoveRange(0, count);
                instances = null;

                // The hook gets the stored instance id; an exception from it falls into the catch
                // below and cancels the task with the Others key.
                AfterCreateTaskInstances(instance.InstanceId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unexpected error");
                Logger.Debug(ex.StackTrace);
                CancelTask(instance, ScheduleTaskErrMsg.Others);
                return;
            }

            // This second CANCELING check comes after the subtasks are stored, so they are
            // bulk-set to CANCELED before the instance is ended.
            using (var taskProvider = new TaskControlProvider())
            {
                instance = taskProvider.GetTaskInstance(instance.InstanceId);
                if (instance.Status == SubtaskInstanceDTO.TaskStatus.CANCELING)
                {
                    var subTasks = taskProvider.GetSubtaskInstancesEntities(instance.InstanceId);
                    taskProvider.BulkUpdateSubtaskInstancesByStatus(subTasks, SubtaskInstanceDTO.TaskStatus.CANCELED);
                    taskProvider.TaskEnded(instance.InstanceId, SubtaskInstanceDTO.TaskStatus.CANCELED, ScheduleTaskErrMsg.Canceled);
                    GoFinished();
                    return;
                }

                // CreatedDate is reset to the moment the instance switches to RUNNING.
                instance.Status = SubtaskInstanceDTO.TaskStatus.RUNNING;
                instance.CreatedDate = DateTime.UtcNow;

                taskProvider.UpdateTaskInstance(instance);

                // Every agent of the target devices is notified, not only the active ones, with
                // the owner class and the instance id each serialized as a JSON string.
                taskProvider.AddAgentNotifications(allAgentIds, "Task", "Start",
                    JsonConvert.SerializeObject(instance.OwnerClass),
                    JsonConvert.SerializeObject(instance.InstanceId.ToString()));
            }
            GoFinished();
        }

        /// <summary>
        /// Wraps the status and description as the single error entry of a SubtaskResultDTO,
        /// serialized to JSON.
        /// </summary>
        private string GenerateSubtaskResult(string status, string description)
        {
            return JsonConvert.SerializeObject(new SubtaskResultDTO
            {
                Errors = new List<ErrorResultDTO>
                {
                    new ErrorResultDTO
                    {
                        Status = status,
                        Description = description
                    }
                }
            });
        }

        protected virtual bool NeedSubInstanceWhenNoAgent()
        {
            return true;
        }

        /// <summary>
        /// By default, only the task's target devices whose state is Managed are used.
        /// </summary>
        public virtual ICollection<DeviceBase> GetTargetDevices()
        {
            using (TaskControlProvider wProvider = new TaskControlProvider())
            {
                return wProvider.GetTaskTargetDevices(ScheduledTask.TaskId).Where(d => d.State == DeviceBase.DeviceState.Managed).ToList();
            }
        }

        /// <summary>
        /// By default each subtask gets the task's whole Contents, whatever the device.
        /// </summary>
        public virtual string GetSubtaskContent(Guid deviceId)
        {
            return ScheduledTask.Contents;
        }

        public virtual void ValidateTaskContents()
        {
        }

        public virtual void AfterCreateTaskInstances(Guid taskInstanceId)
        {
        }

        public virtual void GoFinished()
        {
        }

        /// <summary>
        /// Only the instance record is ended here; subtasks that are already stored are left as
        /// they are.
        /// </summary>
        private void CancelTask(TaskInstance instance, string message)
        {
            using (var provider = new TaskControlProvider())
            {
                provider.TaskEnded(instance.InstanceId, SubtaskInstanceDTO.TaskStatus.CANCELED, message);
            }
        }
    }
}
