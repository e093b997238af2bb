/*
 * Schedules one DCM distribution subtask per device on the long-term queue and owns the file cache
 * those subtasks read. BatchPrepare loads comm settings and the subtask instances from the router.
 * MapToSubTask fetches the file cache on first use, and OnSubtaskEnd deletes it after the last
 * subtask.
 */
using System;
using Newtonsoft.Json;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.MCAgent.FileCache;
using Selnevel.BRIDEMEX.MC.MCAgent.TaskAPI;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DcmDataDistribute;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.DcmDataDistribute
{
    public class DcmDataDistributeTask : ScheduleTaskbase
    {
        /// <summary>
        /// Set lazily in MapToSubTask and read by each DcmDataDistributeSubTask through its
        /// TaskBase.
        /// </summary>
        public FileCacheAction FileAction { get; set; }
        public override SubtaskQueues.QueueName BeforeEnqueueSubtask(Subtask subtask)
        {
            return SubtaskQueues.QueueName.LongTerm;
        }

        public override void BatchPrepare(string i_taskId, object i_instance)
        {
            base.BatchPrepare(i_taskId, i_instance);
            CommSettings = RouterAPIFacade.GetCommSettings();

            var awsDtos = RouterAPIFacade.GetSubtaskInstancesForBatch(Guid.Parse(TaskId));
            foreach (var awsDto in awsDtos.Select(MapToSubTask))
            {
                AddBatchSubtask(Guid.Parse(awsDto.Target), awsDto);
            }
        }

        protected override string GetHookerName()
        {
            return "DcmDataDistribute";
        }

        protected override Subtask MapToSubTask(SubtaskInstanceDTO subtaskInstanceDto)
        {
            if (FileAction == null)
            {
                FileAction = FileCacheManager.GetFileCacheAction(TaskId);
            }
            var distributeResult = JsonConvert.DeserializeObject<DcmDataDistributeDto>(subtaskInstanceDto.Contents);
            // Subtask id and target are both the device id; BatchPrepare parses the target back
            // into a Guid.
            return new Subtask(TaskId,
                subtaskInstanceDto.DeviceId.ToString(),
                typeof(DcmDataDistributeSubTask).FullName,
                subtaskInstanceDto.DeviceId.ToString(),
                distributeResult,
                TaskAPIController.StatusToStatus(subtaskInstanceDto.Status));
        }

        protected override bool OnSubtaskEnd(SubtaskResult i_result, bool isLastSubtask)
        {
            // Deleting only after the last subtask keeps the cached file available to every
            // earlier subtask; clearing the field lets a later MapToSubTask fetch it again.
            if (isLastSubtask && FileAction != null)
            {
                FileAction.Delete();
                FileAction = null;
            }
            return base.OnSubtaskEnd(i_result, isLastSubtask);
        }
    }
}
