/*
 * Serves as the shared base for scheduled DAM application tasks whose contents deserialize to T.
 * ValidateTaskContents must run before GetTargetDevices, because it fills m_taskContents, which
 * target selection reads. Targets are devices with a manufacturer starting with "Selnevel", State
 * 0, and an Application resource whose status is not "0". They are narrowed either by the task's
 * regions or, when TargetSelection is set, by the base class's explicit selection.
 * MakeBatchTaskInstance stores the instance and bulk-inserts one subtask per target in chunks of
 * 100. Subtask contents come from the subclass, and unsupported devices get subtasks that are
 * already failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Scanner.Model;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.DTO.MA;


namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Commons
{
    public abstract class DamTaskRunnerBase<T> : ScheduleTaskRunner where T : ApplicationTaskContentsBase
    {
        /// <summary>
        /// Stays null until ValidateTaskContents succeeds, so calling GetTargetDevices first throws
        /// a NullReferenceException on TargetSelection.
        /// </summary>
        private T m_taskContents = null;

        private const int ChunkSize = 3000;

        #region generate device filter & resource filter
        /// <summary>
        /// Base device query shared by every branch of GetTargetDevices. The region branch copies
        /// it rather than adding to it.
        /// </summary>
        private static readonly List<Filter> deviceFilters = new List<Filter>
            {
                new Filter {Name = Reflection.GenerateSelector((DeviceBaseEntity d) => d.Manufacturer), Operation = Filter.Op.StartsWith, Values = new[] {"Selnevel"}},
                new Filter {Name = Reflection.GenerateSelector((DeviceBaseEntity d) => d.State), Operation = Filter.Op.Equal, Values = new[] { 0.ToString() }},
            };

        // device should have an application, and the application should not in uninstalling status.
        private static readonly List<Filter> resourceFiltersWithApps = new List<Filter>
            {
                new Filter {Name = Reflection.GenerateSelector((Application d) => d.ApplicationStatus), Operation = Filter.Op.NotEqual, Values = new[] { "0" }},
            };
        #endregion

        /// <summary>
        /// Called once per subtask with the same task, so all subtasks of a batch get contents
        /// built from one ScheduledTask.
        /// </summary>
        protected abstract string GetSubtaskContent(ScheduledTask task);

        public override void ValidateTaskContents()
        {
            // Missing or empty contents fail validation before any parsing is attempted.
            if (string.IsNullOrEmpty(ScheduledTask.Contents))
                throw new ScheduleTaskValidateException();

            try
            {
                m_taskContents = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(ScheduledTask.Contents);
            }
            catch (Exception)
            {
                // The JSON error is discarded; callers see only ScheduleTaskValidateException.
                throw new ScheduleTaskValidateException();
            }
        }

        public override ICollection<DeviceBase> GetTargetDevices()
        {
            List<DeviceBase> targetDevices;

            // False means the filter query alone picks the targets. True means starting from the
            // base class's chosen devices and keeping those that also pass the filters.
            if (!m_taskContents.TargetSelection)
            {
                // With AnyRegion set, no region filter is added.
                if (ScheduledTask.AnyRegion)
                {
                    using (var nodeProvider = new Selnevel.BRIDEMEX.MC.Node.NodeProvider())
                    {
                        var deviceResource = new Application();

                        targetDevices = nodeProvider.GetDevices(
                            deviceResource,
                            new Query(deviceFilters, null),
                            resourceFiltersWithApps
                            ).ToList();
                    }
                }
                else
                {
                    string[] regionIds;

                    using (var taskProvider = new TaskControlProvider())
                    {
                        regionIds =
                            taskProvider
                                .GetTaskRegionIds(ScheduledTask.TaskId)
                                .Select(r => r.ToString())
                                .ToArray();
                    }

                    // Copying the static list keeps the region filter out of deviceFilters, which
                    // later calls reuse.
                    var deviceFiltersWithRegion = new List<Filter>(deviceFilters);
                    deviceFiltersWithRegion.Add(new Filter
                    {
                        Name = Reflection.GenerateSelector((DeviceBaseEntity d) => d.RegionId),
                        Operation = Filter.Op.Equal,
                        Values = regionIds,
                    });

                    using (var nodeProvider = new NodeProvider())
                    {
                        var deviceResource = new Application();

                        targetDevices = nodeProvider.GetDevices(
                            deviceResource,
                            new Query(deviceFiltersWithRegion, null),
                            resourceFiltersWithApps
                            ).ToList();
                    }
                }
            }
            else
            {
                using (var nodeProvider = new NodeProvider())
                {
                    var deviceResource = new Application();

                    // The HashSet makes each Contains check in the Where below a lookup rather
                    // than a scan of the filtered list.
                    var deviceIds = new HashSet<Guid>(
                        nodeProvider.GetDevices(
                            deviceResource,
                            new Query(deviceFilters, null),
                            resourceFiltersWithApps)
                            .Select(d => d.DeviceId)
                            .AsEnumerable()
                            );

                    // Selected devices that fail the manufacturer, state or application filters
                    // are dropped without any error.
                    targetDevices = base.GetTargetDevices().Where(d => deviceIds.Contains(d.DeviceId)).ToList();
                }
            }

            return targetDevices;
        }

        public override string GetSubtaskContent(Guid deviceId)
        {
            // The deviceId is ignored, so every subtask of a task gets the same content string.
            return GetSubtaskContent(ScheduledTask);
        }

        public override Guid MakeBatchTaskInstance(ScheduledTask i_task, Guid i_batchTaskId, Guid i_batchTaskInstanceId, string regions = "*")
        {
            var taskInstance = i_task.CreateTaskInstance(regions, i_batchTaskInstanceId);

            var targets = GetBatchTarget(i_batchTaskId, regions);

            using (var taskProvider = new TaskControlProvider())
            {
                // The stored instance replaces the local one, and its InstanceId links every
                // subtask created below.
                taskInstance = taskProvider.AddTaskInstance(taskInstance);
            }

            // Each chunk of up to 100 devices is inserted through its own provider; for example,
            // 250 targets become inserts of 100, 100 and 50.
            foreach (var deviceChunk in targets.SliceIntoChunk(100))
            {
                var subtaskInstances = deviceChunk.Select(dev => CreateSubtaskInstance(dev, i_task, taskInstance.InstanceId));

                using (var taskProvider = new TaskControlProvider())
                {
                    taskProvider.BulkAddSubtaskInstances(subtaskInstances);
                }
            }

            // Unlike DamChangeSmsPasswordTaskRunner, this method does not ask the provider to end
            // the instance when all subtasks have already ended.
            return taskInstance.InstanceId;
        }

        protected DamTaskRunnerBase()
            : base()
        {
        }

        private SubtaskInstance CreateSubtaskInstance(DeviceBase device, ScheduledTask task, Guid taskInstanceId)
        {
            var instance = new SubtaskInstance
            {
                AgentId = device.AgentId,
                InstanceId = taskInstanceId,
                DeviceId = device.DeviceId,
                Contents = GetSubtaskContent(task),
            };

            // This is an exact match, while deviceFilters uses StartsWith. A manufacturer that
            // only starts with "Selnevel" passes target selection yet gets a failed NotSupport
            // subtask here.
            if (device.Manufacturer != "Selnevel" || !IsDeviceHaveApplication(device.DeviceId))
            {
                var result = new SubtaskResultDTO();
                result.AddCommonError(SubtaskErrorStatus.NotSupport, SubtaskErrorStr.DeviceNotSupportErrorStr);

                instance.Result = JsonConvert.SerializeObject(result);
                instance.Status = SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED;
                instance.EndedDate = DateTime.UtcNow;
            }

            return instance;
        }

        /// <summary>
        /// Invoke node manager to check whether the given device has app
        /// </summary>
        /// <param name="deviceId">device Id</param>
        /// <returns></returns>
        public static bool IsDeviceHaveApplication(Guid deviceId)
        {
            using (var nodeProvider = new Selnevel.BRIDEMEX.MC.Node.NodeProvider())
            {
                return nodeProvider.GetResources<Application>(deviceId).Count() > 0;
            }
        }

        public override string CopyContentsForRecover(string contents)
        {
            // Parse errors propagate as thrown by JsonConvert; nothing wraps them in
            // ScheduleTaskValidateException.
            var taskContent = JsonConvert.DeserializeObject<T>(contents);

            // since the target devices is a fixed list which is going to be copied from the original one,
            // so we simply make the target selection to true here.
            taskContent.TargetSelection = true;

            // Only TargetSelection changes; for example, contents with TargetSelection false come
            // back with it set to true and every other field as deserialized.
            return JsonConvert.SerializeObject(taskContent);
        }
    }
}
