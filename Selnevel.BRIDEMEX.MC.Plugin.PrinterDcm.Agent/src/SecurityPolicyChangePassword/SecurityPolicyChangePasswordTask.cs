/*
 * Builds the batch for the security-policy password change. BatchPrepare loads the communication
 * settings that each SecurityPolicyChangePasswordSubTask reads through TaskBase, maps every
 * subtask instance of the task to a Subtask and registers it under its device Guid.
 */
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.MCAgent.TaskAPI;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicyChangePassword;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.SecurityPolicyChangePassword
{
    public class SecurityPolicyChangePasswordTask : ScheduleTaskbase
    {
        public override void BatchPrepare(string i_taskId, object i_instance)
        {
            base.BatchPrepare(i_taskId, i_instance);

            // Set before any subtask runs, because Go casts TaskBase to this class to read Timeout
            // and Retries.
            CommSettings = RouterAPIFacade.GetCommSettings();
            // ToList maps every instance once before any subtask is registered, so a mapping error
            // stops the whole preparation.
            IEnumerable<Subtask> subtasksForBatch = (from subtaskInstanceDto in RouterAPIFacade.GetSubtaskInstancesForBatch(Guid.Parse(TaskId))  
                                                     select MapToSubTask(subtaskInstanceDto)).ToList();
            foreach (Subtask item in subtasksForBatch)
            {
                // The registration key is the Target Guid, which is the device id set in
                // MapToSubTask.
                AddBatchSubtask(Guid.Parse(item.Target), item);
            }
        }
        protected override string GetHookerName()
        {
            return "SecurityPolicyChangePassword";
        }

        /// <summary>
        /// Map the SubtaskInstanceDto to Subtask
        /// </summary>
        /// <param name="subtaskInstanceDto">SubtaskInstanceDto waiting to map</param>
        /// <returns>Subtask</returns>
        protected override Subtask MapToSubTask(SubtaskInstanceDTO subtaskInstanceDto)
        {
            // Contents that are not valid JSON make this throw during BatchPrepare, before any
            // subtask runs.
            SecurityPolicyChangePasswordDto securityPolicyChangePasswordDto = JsonConvert.DeserializeObject<SecurityPolicyChangePasswordDto>(subtaskInstanceDto.Contents);
            // The subtask's class name and its device id are stored so the runner can find
            // SecurityPolicyChangePasswordSubTask and its Go can look up the device.
            return new Subtask(base.TaskId,
                subtaskInstanceDto.DeviceId.ToString(),
                typeof(SecurityPolicyChangePasswordSubTask).FullName,
                subtaskInstanceDto.DeviceId.ToString(),
                securityPolicyChangePasswordDto,
                TaskAPIController.StatusToStatus(subtaskInstanceDto.Status));
        }
    }
}
