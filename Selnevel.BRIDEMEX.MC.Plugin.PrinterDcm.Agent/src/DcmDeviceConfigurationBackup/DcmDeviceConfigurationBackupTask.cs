/*
 * Schedules one configuration-backup subtask per device on the long-term queue. BatchPrepare loads
 * comm settings for the subtasks and fetches the batch's subtask instances from the router.
 * MapToSubTask deserializes each instance's JSON contents into a DcmBackupResultDto and binds it
 * to a DcmDeviceConfigurationBackupSubTask keyed by device id.
 */
using System;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.MCAgent.TaskAPI;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DcmDeviceConfigurationBackup;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.DcmDeviceConfigurationBackup
{
    public class DcmDeviceConfigurationBackupTask : ScheduleTaskbase
    {
        public override SubtaskQueues.QueueName BeforeEnqueueSubtask(Subtask subtask)
        {
            return SubtaskQueues.QueueName.LongTerm;
        }

        public override void BatchPrepare(string i_taskId, object i_instance)
        {
            base.BatchPrepare(i_taskId, i_instance);
            // Stored on the task so that each subtask's GetCommSettings can read it.
            CommSettings = RouterAPIFacade.GetCommSettings();
            var awsDtos = RouterAPIFacade.GetSubtaskInstancesForBatch(Guid.Parse(TaskId));
            foreach (var awsDto in awsDtos.Select(MapToSubTask))
            {
                // The target is the device id string set in MapToSubTask, parsed back into a Guid.
                AddBatchSubtask(Guid.Parse(awsDto.Target), awsDto);
            }
        }

        protected override Subtask MapToSubTask(SubtaskInstanceDTO subtaskInstanceDto)
        {
            var backupResult = JsonConvert.DeserializeObject<DcmBackupResultDto>(subtaskInstanceDto.Contents);
            return new Subtask(TaskId,
                subtaskInstanceDto.DeviceId.ToString(),
                typeof(DcmDeviceConfigurationBackupSubTask).FullName,
                subtaskInstanceDto.DeviceId.ToString(),
                backupResult,
                TaskAPIController.StatusToStatus(subtaskInstanceDto.Status));
        }

        protected override string GetHookerName()
        {
            return "DcmDeviceConfigurationBackup";
        }
    }
}
