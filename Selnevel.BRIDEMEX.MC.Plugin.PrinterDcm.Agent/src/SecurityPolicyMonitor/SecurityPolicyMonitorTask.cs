/*
 * Prepares a batch of security-policy audits, one subtask per device. BatchPrepare fetches comm
 * settings once and stores them on the task for each SecurityPolicyMonitorSubTask to read. It then
 * loads the batch's subtask instances, maps each one and registers it under its target device
 * Guid.
 */
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.MCAgent.TaskAPI;
using System;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.SecurityPolicyMonitor
{
    /// <summary>
    /// Defines the <see cref="SecurityPolicyMonitorTask" />
    /// </summary>
    public class SecurityPolicyMonitorTask : ScheduleTaskbase
    {
        #region Methods

        public override void BatchPrepare(string i_taskId, object i_instance)
        {
            base.BatchPrepare(i_taskId, i_instance);
            this.CommSettings = RouterAPIFacade.GetCommSettings();
            var subTaskInstance = RouterAPIFacade.GetSubtaskInstancesForBatch(Guid.Parse(this.TaskId));
            foreach (var subtask in subTaskInstance.Select(dto => { return MapToSubTask(dto); }))
            {
                AddBatchSubtask(Guid.Parse(subtask.Target), subtask);
            }

        }

        /// <summary>
        /// The MapToSubTask
        /// </summary>
        /// <param name="subtaskInstanceDto">The subtaskInstanceDto<see cref="SubtaskInstanceDTO"/></param>
        /// <returns>The <see cref="Subtask"/></returns>
        protected override Subtask MapToSubTask(SubtaskInstanceDTO subtaskInstanceDto)
        {
            // Contents becomes a SecurityPolicyAuditResultDto passed to the subtask; the device id
            // string fills two constructor positions, next to SecurityPolicyMonitorSubTask's full
            // type name.
            var dto = JsonConvert.DeserializeObject<SecurityPolicyAuditResultDto>(subtaskInstanceDto.Contents);
            return new Subtask(TaskId, subtaskInstanceDto.DeviceId.ToString(), typeof(SecurityPolicyMonitorSubTask).FullName, subtaskInstanceDto.DeviceId.ToString(), dto, TaskAPIController.StatusToStatus(subtaskInstanceDto.Status));
        }

        protected override string GetHookerName()
        {
            // The same name SecurityPolicyMonitorSubTask.SendResults posts its results under.
            return "SecurityPolicyMonitor";
        }
        #endregion Methods
    }
}
