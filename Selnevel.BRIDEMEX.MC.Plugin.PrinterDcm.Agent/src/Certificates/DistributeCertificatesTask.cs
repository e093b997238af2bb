using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.MCAgent.TaskAPI;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DistributeCertificates;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Certificates
{
    /// <summary>
    /// The Manager's certificate distributions (AddCertificates, AddCertKeys, RemoveCertificates): one
    /// DistributeCertificatesSubTask per device, with the certificates and keys that the task instance
    /// carries inline.
    /// </summary>
    public abstract class DistributeCertificatesTask : ScheduleTaskbase
    {
        private DistributeCertificatesTaskDto m_contents;

        public override SubtaskQueues.QueueName BeforeEnqueueSubtask(Subtask subtask)
        {
            return SubtaskQueues.QueueName.LongTerm;
        }

        public override void BatchPrepare(string i_taskId, object i_instance)
        {
            base.BatchPrepare(i_taskId, i_instance);
            CommSettings = RouterAPIFacade.GetCommSettings();
            foreach (var subtask in RouterAPIFacade.GetSubtaskInstancesForBatch(Guid.Parse(TaskId)).Select(MapToSubTask).ToList())
            {
                AddBatchSubtask(Guid.Parse(subtask.Target), subtask);
            }
        }

        /// <summary>
        /// A device's share of the task: every certificate to add or delete and the keys to delete; of
        /// the keys to add, those the Manager picked for the device (all when it picked none by id).
        /// </summary>
        protected override Subtask MapToSubTask(SubtaskInstanceDTO subtaskInstanceDto)
        {
            if (m_contents == null)
            {
                m_contents = JsonConvert.DeserializeObject<DistributeCertificatesTaskDto>(RouterAPIFacade.GetTaskInstance(Guid.Parse(TaskId)).Contents);
            }
            var request = JsonConvert.DeserializeObject<DistributeCertificatesSubtaskRequestDto>(subtaskInstanceDto.Contents);
            var addKeyIds = (m_contents.AddKeyIds ?? new string[0]).ToList();
            var addKeys = (m_contents.AddKeys ?? new byte[0][]).ToList();
            var content = new CertDistributeContent
            {
                DevicePlatform = request.DevicePlatform,
                Adds = m_contents.Adds ?? new byte[0][],
                Dels = m_contents.Dels ?? new byte[0][],
                DelKeys = m_contents.DelKeys ?? new byte[0][],
                AddKeys = request.AddKeyIds == null ? addKeys : addKeys.Where((k, i) => request.AddKeyIds.Contains(addKeyIds[i])).ToList(),
            };
            return new Subtask(TaskId,
                subtaskInstanceDto.DeviceId.ToString(),
                typeof(DistributeCertificatesSubTask).FullName,
                subtaskInstanceDto.DeviceId.ToString(),
                content,
                TaskAPIController.StatusToStatus(subtaskInstanceDto.Status));
        }
    }

    public class AddCertificatesTask : DistributeCertificatesTask
    {
        protected override string GetHookerName() => DistributeCertificatesTaskDto.OWNERCLASS_ADD;
    }

    public class AddCertKeysTask : DistributeCertificatesTask
    {
        protected override string GetHookerName() => DistributeCertificatesTaskDto.OWNERCLASS_ADDKEYS;
    }

    public class RemoveCertificatesTask : DistributeCertificatesTask
    {
        protected override string GetHookerName() => DistributeCertificatesTaskDto.OWNERCLASS_REMOVE;
    }

    /// <summary>
    /// Runs a CertDistributeSubtask for the device with the task's comm settings, a fresh random
    /// 32-character password for the DCM files and a temporary folder deleted afterwards.
    /// </summary>
    public class DistributeCertificatesSubTask : SubtaskBase
    {
        public override SubtaskResult Go(Subtask i_subtask)
        {
            var sub = new CertDistributeSubtask
            {
                CommSettings = ((DistributeCertificatesTask)TaskBase).CommSettings,
                TempDirectory = CertBackupSubtask.GetTempDirectory(),
                Password = DcmService.RandomString(32),
                TaskBase = TaskBase,
            };
            try
            {
                return sub.Go(i_subtask);
            }
            finally
            {
                if (Directory.Exists(sub.TempDirectory))
                {
                    Directory.Delete(sub.TempDirectory, true);
                }
            }
        }
    }
}
