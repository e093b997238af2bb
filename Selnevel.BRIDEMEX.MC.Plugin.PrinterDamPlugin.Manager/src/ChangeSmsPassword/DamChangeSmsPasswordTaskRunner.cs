/*
 * Runs scheduled change-SMS-password tasks for devices whose manufacturer is exactly "Selnevel".
 * MakeBatchTaskInstance first stores the task instance, then inserts one subtask per batch target
 * in chunks of 100, each through its own provider. Finally it asks the provider to end the
 * instance if every subtask has already ended. Subtasks carry empty contents. Devices that are not
 * from that manufacturer, or have no Application resource, get a subtask that is already failed.
 * StringifyTaskInstanceContents blanks both password fields before the contents are rendered as
 * text.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.TaskControl;
using System.Collections.Concurrent;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Scanner.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.ChangeSmsPassword
{
    public class DamChangeSmsPasswordTaskRunner : ScheduleTaskRunner
    {
        #region constants
        private const string OWNER_CLASS = "DamChangeSmsPassword";
        #endregion

        protected override string GetOwnerKlass()
        {
            return OWNER_CLASS;
        }

        public override string StringifyTaskInstanceContents(string contents)
        {
            try
            {
                // If the contents do not parse as ChangeSmsPasswordDto, the catch returns the
                // original string unchanged.
                var content = JsonConvert.DeserializeObject<ChangeSmsPasswordDto>(contents);
                content._CurrentPassword = string.Empty;
                content._NewPassword = string.Empty;
                return JsonConvert.SerializeObject(content);
            }
            catch 
            {
                return contents;
            }
        }

        public override ICollection<DeviceBase> GetTargetDevices()
        {
            // Exact, case-sensitive comparison applied to whatever devices the base class selects.
            return base.GetTargetDevices().Where(d => d.Manufacturer == "Selnevel").ToList();
        }

        public override string GetSubtaskContent(Guid deviceId)
        {
            // The deviceId is ignored; CreateSubtaskInstance likewise sets Contents to an empty
            // string.
            return string.Empty;
        }

        public override Guid MakeBatchTaskInstance(ScheduledTask i_task, Guid i_batchTaskId, Guid i_batchTaskInstanceId, string regions = "*")
        {
            var taskInstance = i_task.CreateTaskInstance(regions, i_batchTaskInstanceId);

            var targets = GetBatchTarget(i_batchTaskId, regions);

            using (var taskProvider = new TaskControlProvider())
            {
                // The instance returned by the provider replaces the local one, and its InstanceId
                // is what every subtask below references.
                taskInstance = taskProvider.AddTaskInstance(taskInstance);
            }

            // Each chunk gets its own provider and bulk insert; for example, 250 targets become
            // inserts of 100, 100 and 50.
            foreach (var deviceChunk in targets.SliceIntoChunk(100))
            {
                var subtaskInstances = deviceChunk.Select(dev => CreateSubtaskInstance(taskInstance, dev));

                using (var taskProvider = new TaskControlProvider())
                {
                    taskProvider.BulkAddSubtaskInstances(subtaskInstances);
                }
            }


            // cannot forget mark task instance as ended ...
            using (TaskControlProvider taskProvider = new TaskControlProvider())
            {
                // Subtasks for unsupported devices are created already COMPLETED_FAILED with an
                // end date. If every target is unsupported, this call can close the instance at
                // once.
                taskProvider.TaskEndedIfAllSubtaskEnded(taskInstance.InstanceId);
            }

            return taskInstance.InstanceId;
        }

        private SubtaskInstance CreateSubtaskInstance(TaskInstance taskInstance, DeviceBase device)
        {
            var instance = new SubtaskInstance
            {
                AgentId = device.AgentId,
                InstanceId = taskInstance.InstanceId,
                DeviceId = device.DeviceId,
                Contents = string.Empty,
            };

            // Because of the short-circuit, the NodeProvider lookup runs only for devices whose
            // manufacturer already matches.
            if (device.Manufacturer != "Selnevel" || !IsDeviceHaveApplication(device.DeviceId))
            {
                var result = new SubtaskResultDTO();
                // The failure is recorded as a NotSupport common error, serialized to JSON in
                // Result, and stamped with a UTC end date.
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
        private static bool IsDeviceHaveApplication(Guid deviceId)
        {
            using (var nodeProvider = new NodeProvider())
            {
                return nodeProvider.GetResources<Application>(deviceId).Count() > 0;
            }
        }
    }
}
