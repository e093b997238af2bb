/*
 * Creates a firmware-update task instance and its per-device subtasks for a batch run, and limits
 * scheduled targets to devices whose manufacturer matches. The task instance is stored before any
 * subtask, so each subtask can carry its InstanceId. Devices are deduplicated by id and written in
 * chunks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareUpdate
{
    public class FirmwareUpdateTaskRunner : ScheduleTaskRunner
    {
        private const string OWNERCLASS = "FirmwareUpdate";

        public override Guid MakeBatchTaskInstance(ScheduledTask i_task, Guid i_batchTaskId, Guid i_batchTaskInstanceId,
                                                   string regions = "*")
        {
            ICollection<DeviceBase> devices = GetBatchTarget(i_batchTaskId, regions);
            TaskInstance taskInstance = i_task.CreateTaskInstance(regions, i_batchTaskInstanceId);
            using (TaskControlProvider taskControlProvider = new TaskControlProvider())
            {
                taskControlProvider.AddTaskInstance(taskInstance);
            }

            // Duplicate device ids are kept once, then written 100 per BulkAddSubtaskInstances
            // call, each with its own provider: for example, 250 distinct devices take three calls
            // of 100, 100 and 50.
            foreach (IEnumerable<DeviceBase> subDevices in devices.DistinctByDeviceId().ToList().SliceIntoChunk(100))
            {
                // Contents are empty, matching what GetSubtaskContent returns.
                IEnumerable<SubtaskInstance> subtaskInstances = subDevices.Select(dev => new SubtaskInstance
                {
                    InstanceId = taskInstance.InstanceId,
                    AgentId = dev.AgentId,
                    DeviceId = dev.DeviceId,
                    Contents = string.Empty
                });
                using (TaskControlProvider taskControlProvider = new TaskControlProvider())
                {
                    taskControlProvider.BulkAddSubtaskInstances(subtaskInstances);
                }
            }

            return taskInstance.InstanceId;
        }

        public override ICollection<DeviceBase> GetTargetDevices()
        {
            // Only devices whose manufacturer is exactly "Selnevel" are targeted; the comparison
            // is case-sensitive.
            return base.GetTargetDevices().Where(dev => dev.Manufacturer == "Selnevel").ToList();
        }

        protected override string GetOwnerKlass()
        {
            return OWNERCLASS;
        }

        /// <summary>
        /// Every device gets the same empty content, so subtasks differ only by agent and device
        /// id.
        /// </summary>
        public override string GetSubtaskContent(Guid deviceId)
        {
            return string.Empty;
        }
    }
}
