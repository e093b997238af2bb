/*
 * Builds and schedules certificate-retrieval subtasks for printer devices. MakeBatchTaskInstance
 * first stores a task instance, then creates one subtask per distinct target device, inserting
 * them in chunks of 100. Each subtask carries the JSON request from MakeSubtaskContent, which
 * holds the device platform read from the device's DcmAbility record. Devices that fail
 * DcmAbility.HasCertAbility get a subtask that is already CANCELED with a NotSupport error.
 * Finally, task control is asked to end the instance if all its subtasks have ended. Each step
 * opens and disposes its own TaskControlProvider.
 */
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.GetCerfiticates;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.GetCertificates
{
    public class GetCertificatesTaskRunner : ScheduleTaskRunner
    {
        protected override string GetOwnerKlass() { return "GetCertificates"; }

        /// <summary>
        /// Serializes the same DTO that CreateSubtaskInstance stores, so both paths give identical
        /// JSON for a device.
        /// </summary>
        public override string GetSubtaskContent(Guid deviceId)
        {
            return JsonConvert.SerializeObject(MakeSubtaskContent(deviceId));
        }

        private GetCertificatesSubtaskRequestDto MakeSubtaskContent(Guid deviceId)
        {
            // NADA_XPT (the generic DCM service) is the default when the device has no ability record or its platform text
            // does not parse.
            GetCertificatesSubtaskRequestDto dto = new GetCertificatesSubtaskRequestDto
            {
                DevicePlatform = DevicePlatform.NADA_XPT
            };
            //set DevicePlatform for accurate request
            using (var nodeProvider = new NodeProvider())
            {
                // Only the first ability record is read; with none, ability is null and the
                // default platform stays.
                var ability = nodeProvider.GetResources<DcmAbility>(deviceId).FirstOrDefault();
                DevicePlatform platform;
                // TryParse is case-sensitive here and returns false on null or unknown text, which
                // leaves the default; numeric text such as "2" also parses, even to an undefined
                // value.
                if ((ability != null) && Enum.TryParse(ability.DevicePlatform, out platform))
                {
                    dto.DevicePlatform = platform;
                }
            }
            return dto;
        }

        public override ICollection<DeviceBase> GetTargetDevices()
        {
            // Keeps only devices for which HasCertAbility is true; ToList runs that check once per
            // device.
            return base.GetTargetDevices().Where(d => DcmAbility.HasCertAbility(d.DeviceId)).ToList();
        }
        public override Guid MakeBatchTaskInstance(ScheduledTask i_task, Guid i_batchTaskId, Guid i_batchTaskInstanceId, string regions = "*")
        {
            TaskInstance instance = i_task.CreateTaskInstance(regions, i_batchTaskInstanceId);

            using (var tcProvider = new TaskControlProvider())
            {
                // The instance is stored before any subtask, because every subtask refers to its
                // InstanceId.
                tcProvider.AddTaskInstance(instance);
            }

            //devices will include all possible subtasks
            var devices = GetBatchTarget(i_batchTaskId, regions).DistinctByDeviceId().ToList();

            //Extend to support large number of subtask
            foreach (var devicesPerSubtasks in devices.SliceIntoChunk(100))
            {
                // Select is lazy, so CreateSubtaskInstance, with its per-device NodeProvider
                // lookup, runs only when BulkAddSubtaskInstances enumerates the chunk.
                var subtasks = devicesPerSubtasks.Select(dev => CreateSubtaskInstance(instance, dev));
                using (var tcProvider = new TaskControlProvider())
                {
                    tcProvider.BulkAddSubtaskInstances(subtasks);
                }
            }
            //This implementation will ensure that if there's not subtasks created the instance will get closed
            using (var tcProvider = new TaskControlProvider())
            {
                tcProvider.TaskEndedIfAllSubtaskEnded(instance.InstanceId);
            }
            return instance.InstanceId;
        }

        /// <summary>
        /// Batch targets come from GetBatchTarget rather than the filtered GetTargetDevices, so the
        /// ability check is repeated here per device; supported devices keep the default Status of
        /// a new SubtaskInstance.
        /// </summary>
        private SubtaskInstance CreateSubtaskInstance(TaskInstance taskInstance, DeviceBase device)
        {
            SubtaskInstance subtask = new SubtaskInstance
            {
                AgentId = device.AgentId,
                InstanceId = taskInstance.InstanceId,
                DeviceId = device.DeviceId
            };

            // Contents are filled even for devices that are cancelled below.
            var contents = MakeSubtaskContent(device.DeviceId);

            subtask.Contents = JsonConvert.SerializeObject(contents);

            if (!DcmAbility.HasCertAbility(device.DeviceId))
            {
                var result = new SubtaskResultDTO();
                result.AddCommonError(SubtaskErrorStatus.NotSupport, SubtaskErrorStr.DeviceNotSupportOrWebServiceNotStartErrorStr);
                subtask.Result = JsonConvert.SerializeObject(result);
                subtask.Status = SubtaskInstanceDTO.TaskStatus.CANCELED;
                // The end time is in UTC, matching the other timestamps this plugin sets with
                // DateTime.UtcNow.
                subtask.EndedDate = DateTime.UtcNow;
            }

            return subtask;
        }
    }
}
