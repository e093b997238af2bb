/*
 * Schedules address book backups as a batch of per-device subtasks run by
 * AbmAddressBookBackupSubTask, all on the long-term queue. BatchPrepare runs the base preparation
 * first and loads communication settings from the router. It then maps each batch subtask instance
 * and registers it under its device Guid. MapToSubTask deserializes the instance's contents into
 * an AddressBookBackupDto and carries the instance status over.
 */
using System;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.MCAgent.TaskAPI;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Agent.AddressBookBackup
{
    public class AbmAddressBookBackupTask : ScheduleTaskbase
    {
        #region Implementation of TaskBase

        public override SubtaskQueues.QueueName BeforeEnqueueSubtask(Subtask subtask)
        {
            return SubtaskQueues.QueueName.LongTerm;
        }

        protected override string GetHookerName()
        {
            return "AbmAddressBookBackup";
        }

        protected override Subtask MapToSubTask(SubtaskInstanceDTO subtaskInstanceDto)
        {
            // Contents must be JSON matching AddressBookBackupDto, since malformed JSON makes
            // JsonConvert throw.
            var address = JsonConvert.DeserializeObject<AddressBookBackupDto>(subtaskInstanceDto.Contents);
            return new Subtask(TaskId, subtaskInstanceDto.DeviceId.ToString(),
                typeof (AbmAddressBookBackupSubTask).FullName, subtaskInstanceDto.DeviceId.ToString(), address,
                TaskAPIController.StatusToStatus(subtaskInstanceDto.Status));
        }

        public override void BatchPrepare(string i_taskId, object i_instance)
        {
            base.BatchPrepare(i_taskId, i_instance);
            CommSettings = RouterAPIFacade.GetCommSettings();
            foreach (
                var subtask in RouterAPIFacade.GetSubtaskInstancesForBatch(Guid.Parse(TaskId)).Select(MapToSubTask))
            {
                AddBatchSubtask(Guid.Parse(subtask.Target), subtask);
            }
        }

        #endregion
    }
}
