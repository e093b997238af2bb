/*
 * Schedules the certificate fetch as a batch over devices and also reports certificates that a
 * device sends outside a batch. BatchPrepare first stores communication settings from the router.
 * It then maps each subtask instance of the batch to a Subtask that names GetCertificatesSubTask
 * and registers it under its device id. That subtask later reads the stored settings through its
 * owning task. SendCertsInDevice builds a successful result by hand, with no scheduled task behind
 * it, and posts it as COMPLETED under the same hooker name.
 */
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.MCAgent.TaskAPI;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.GetCerfiticates;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.GetCertificates
{
    public class GetCertificatesTask : ScheduleTaskbase
    {
        /// <summary>
        /// Matches the name passed to PostSubtaskResult in SendCertsInDevice.
        /// </summary>
        protected override string GetHookerName()
        {
            return "GetCertificates";
        }

        public override void BatchPrepare(string i_taskId, object i_instance)
        {
            base.BatchPrepare(i_taskId, i_instance);

            // Must be stored before the subtasks are added, because GetCertificatesSubTask casts
            // its task and reads CommSettings from it.
            var commSettings = RouterAPIFacade.GetCommSettings();
            base.CommSettings = commSettings;

            SubtaskInstanceDTO[] subInstanceDtoArr = RouterAPIFacade.GetSubtaskInstancesForBatch(Guid.Parse(base.TaskId)).ToArray();

            // 各デバイスでサブタスクを実行する
            foreach(Subtask subTask in subInstanceDtoArr
                .Select(MapToSubTask))
            base.AddBatchSubtask(Guid.Parse(subTask.Target), subTask);

        }

        /// <summary>
        /// The device id is used as both subtask id and target, and the subtask name is the full
        /// type name of GetCertificatesSubTask.
        /// </summary>
        protected override Subtask MapToSubTask(SubtaskInstanceDTO subtaskInstanceDto)
        {
            GetCertificatesSubtaskRequestDto requestDto = JsonConvert.DeserializeObject<GetCertificatesSubtaskRequestDto>(subtaskInstanceDto.Contents);
            return new Subtask(
                base.TaskId,
                subtaskInstanceDto.DeviceId.ToString(),
                typeof(GetCertificatesSubTask).FullName,
                subtaskInstanceDto.DeviceId.ToString(),
                requestDto,
                TaskAPIController.StatusToStatus(subtaskInstanceDto.Status));
        }

        /// <summary>
        /// Unlike the batch path, CertsCount and KeysCount are not filled in here.
        /// </summary>
        public static void SendCertsInDevice(Guid deviceId, IEnumerable<byte[]> certs, IEnumerable<byte[]> keys)
        {
            GetCertificatesSubtaskResultDto content = new GetCertificatesSubtaskResultDto()
                {
                    Certs = certs,
                    Keys = keys
                };
            SubtaskResultDTO result = new SubtaskResultDTO();
            result.AddDetail(content);

            // サブタスクのレスポンス
            SubtaskResult subtaskResult = new SubtaskResult()
            {
                TaskId = Guid.Empty.ToString(),
                SubtaskId = Guid.NewGuid().ToString(),
                Target = deviceId.ToString(),
                Status = SubtaskResult.StatusCode.Success,
                Result = result
            };

            // Only the serialized result and the device id from subtaskResult are posted; the
            // generated subtask id is not passed on.
            RouterAPIFacade.PostSubtaskResult(
                "GetCertificates",
                Guid.Parse(subtaskResult.TaskId),
                Guid.Parse(subtaskResult.Target),
                null,
                SubtaskInstanceDTO.TaskStatus.COMPLETED,
                JsonConvert.SerializeObject(subtaskResult.Result),
                true);
        }

    }
}
