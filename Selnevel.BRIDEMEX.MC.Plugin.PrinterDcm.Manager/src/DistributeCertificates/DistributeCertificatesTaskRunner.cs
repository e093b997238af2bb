/*
 * Shared base for scheduled tasks that add or remove certificates and keys on devices. Task
 * contents first hold only certificate and key ids. When a task instance is created, either in
 * AfterCreateTaskInstances or in MakeBatchTaskInstance, FillWithCerts resolves those ids to raw
 * bytes and stores them in the instance contents. Each device subtask carries only the device
 * platform. Devices lacking certificate ability get a subtask that is already failed. OnEndTask
 * clears the stored bytes from the instance once the task ends. Subclasses supply target selection
 * and may override subtask creation.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DistributeCertificates;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DistributeCertificates
{
    /// <summary>
    /// manage add or del cert on devices
    /// </summary>
    public abstract class DistributeCertificatesTaskRunner : ScheduleTaskRunner
    {
        #region constant strings
        protected const string NoCertsToRemoveError = "dcm:certificates-remove.subtask.error.nocerts";
        protected const string NoKeysToAddError = "dcm:cert-keys-add.subtask.error.nokeys";
        #endregion

        /// <summary>
        /// Set only by ValidateTaskContents; subclasses read it in GetTargetDevices, so that must
        /// run first.
        /// </summary>
        protected DistributeCertificatesTaskDto TaskContents;

        /// <inheritdoc />
        public override void ValidateTaskContents()
        {
            TaskContents = JsonConvert.DeserializeObject<DistributeCertificatesTaskDto>(ScheduledTask.Contents);
        }
        /// <summary>
        /// Asks DcmAbility once for all ids, then keeps the input devices whose id came back, in
        /// their original order.
        /// </summary>
        protected ICollection<DeviceBase> FilterTargetDevices(IEnumerable<DeviceBase> targets)
        {
            var deviceIds = new HashSet<Guid>(DcmAbility.DevicesHasCertAbility(targets.Select(d => d.DeviceId)));
            return targets.Where(d => deviceIds.Contains(d.DeviceId)).ToList();
        }

        /// <inheritdoc />
        public override void AfterCreateTaskInstances(Guid taskInstanceId)
        {
            // Reloads the stored instance after base creation and rewrites its contents with the
            // resolved certificate and key bytes.
            base.AfterCreateTaskInstances(taskInstanceId);
            using (var p = new TaskControlProvider())
            {
                var taskInstance = p.GetTaskInstance(taskInstanceId);
                var dto = FillWithCerts(JsonConvert.DeserializeObject<DistributeCertificatesTaskDto>(taskInstance.Contents));
                taskInstance.Contents = JsonConvert.SerializeObject(dto);
                p.UpdateTaskInstance(taskInstance);
            }
        }

        /// <summary>
        /// create subtask content
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public override string GetSubtaskContent(Guid deviceId)
        {
            // The subtask content holds only the platform; certificate data is kept in the task
            // instance contents.
            return JsonConvert.SerializeObject(MakeSubtaskContent(deviceId));
        }

        /// <inheritdoc />
        public override string CopyContentsForRecover(string contents)
        {
            var dto = JsonConvert.DeserializeObject<DistributeCertificatesTaskDto>(contents);
            // A recovered copy always targets devices without the linked-device restriction.
            dto.UseLinkedDevices = false;
            return JsonConvert.SerializeObject(dto);
        }

        /// <inheritdoc />
        public override Guid MakeBatchTaskInstance(ScheduledTask i_task, Guid i_batchTaskId, Guid i_batchTaskInstanceId, string regions = "*")
        {
            var instance = i_task.CreateTaskInstance(regions, i_batchTaskInstanceId);
            // The instance is filled before AddTaskInstance, so it is stored with the bytes
            // already in place.
            var dto = FillWithCerts(JsonConvert.DeserializeObject<DistributeCertificatesTaskDto>(instance.Contents));
            instance.Contents = JsonConvert.SerializeObject(dto);

            using (var p = new TaskControlProvider())
            {
                p.AddTaskInstance(instance);
            }

            // Duplicate devices are removed, then targets are added in chunks of 100, e.g. 250
            // devices give bulk adds of 100, 100 and 50, each with its own provider.
            foreach (var slice in GetBatchTarget(i_batchTaskId, regions)
                .DistinctByDeviceId()
                .ToList()
                .SliceIntoChunk(100))
            {
                // The Select is lazy and runs inside BulkAddSubtaskInstances; the base
                // CreateSubtaskInstance does not use dto.
                var instances = slice.Select(dev => CreateSubtaskInstance(dto, instance, dev));
                using (var p = new TaskControlProvider())
                {
                    p.BulkAddSubtaskInstances(instances);
                }
            }
            using (var p = new TaskControlProvider())
            {
                // Subtasks may be created already failed, so the instance can end right away, e.g.
                // when no target has certificate ability.
                p.TaskEndedIfAllSubtaskEnded(instance.InstanceId);
            }
            return instance.InstanceId;
        }

        protected virtual DistributeCertificatesSubtaskRequestDto MakeSubtaskContent(Guid deviceId)
        {
            // UNKNOWN remains when the device has no DcmAbility resource or its platform string
            // does not parse as a DevicePlatform.
            var content = new DistributeCertificatesSubtaskRequestDto { DevicePlatform = DevicePlatform.UNKNOWN};
            using (var dmProvider = new NodeProvider())
            {
                var ability = dmProvider.GetResources<DcmAbility>(deviceId).FirstOrDefault();
                if (ability != null && Enum.TryParse<DevicePlatform>(ability.DevicePlatform, out var platform))
                {
                    content.DevicePlatform = platform;
                }
            }
            return content;
        }

        protected virtual SubtaskInstance CreateSubtaskInstance(DistributeCertificatesTaskDto taskContents,
            TaskInstance taskInstance, DeviceBase device)
        {
            var inst = new SubtaskInstance
            {
                AgentId = device.AgentId,
                InstanceId = taskInstance.InstanceId,
                DeviceId = device.DeviceId,
            };
            var subtaskDto = MakeSubtaskContent(device.DeviceId);
            inst.Contents = JsonConvert.SerializeObject(subtaskDto);
            // Such devices get a subtask marked COMPLETED_FAILED with an end time; other subtasks
            // keep their default status.
            if (!DcmAbility.HasCertAbility(device.DeviceId))
            {
                var result = new SubtaskResultDTO();
                result.AddCommonError(SubtaskErrorStatus.Failed, SubtaskErrorStr.DeviceNotSupportOrWebServiceNotStartErrorStr);
                inst.Result = JsonConvert.SerializeObject(result);
                inst.Status = SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED;
                inst.EndedDate = DateTime.UtcNow;
            }
            return inst;
        }

        /// <summary>
        /// retrieve certificates and keys in byte format and place to DTO
        /// </summary>
        public DistributeCertificatesTaskDto FillWithCerts(DistributeCertificatesTaskDto dto)
        {
            // Only UseLinkedDevices and the four id and byte pairs are copied; any other fields of
            // dto are not carried over.
            var result = new DistributeCertificatesTaskDto { UseLinkedDevices = dto.UseLinkedDevices };
            // The ids are replaced with the ones actually found, so ids and bytes line up by
            // index: AddIds [a,b,c] with b missing gives AddIds [a,c] and Adds [bytes a, bytes c].
            var certs = GetCerts(dto.AddIds);
            result.AddIds = certs.Item1;
            result.Adds = certs.Item2;

            certs = GetCerts(dto.DelIds);
            result.DelIds = certs.Item1;
            result.Dels = certs.Item2;

            var keys = GetKeys(dto.AddKeyIds);
            result.AddKeyIds = keys.Item1;
            result.AddKeys = keys.Item2;

            keys = GetKeys(dto.DelKeyIds);
            result.DelKeyIds = keys.Item1;
            result.DelKeys = keys.Item2;
            return result;
        }

        /// <summary>
        /// get raw certificate data from the given ids
        /// </summary>
        /// <param name="certIds"></param>
        /// <returns></returns>
        private Tuple<IEnumerable<string>, IEnumerable<byte[]>> GetCerts(IEnumerable<String> certIds)
        {
            var resultIds = new List<string>();
            var resultCerts = new List<byte[]>();
            using (var r = new PrinterDcmProvider())
            {
                // A null id list is treated as empty, and ids with no stored certificate are
                // skipped.
                foreach (var certId in certIds ?? Array.Empty<string>())
                {
                    var cert = r.GetCert(certId);
                    if (cert != null)
                    {
                        resultIds.Add(certId);
                        resultCerts.Add(cert.RawData);
                    }
                }
            }
            return Tuple.Create(resultIds.AsEnumerable(), resultCerts.AsEnumerable());
        }

        /// <summary>
        /// get pkcs12 key data from the given ids
        /// </summary>
        /// <param name="keyIds"></param>
        /// <returns></returns>
        private Tuple<IEnumerable<string>, IEnumerable<byte[]>> GetKeys(IEnumerable<String> keyIds)
        {
            var resultIds = new List<string>();
            var resultKeys = new List<byte[]>();
            using (var r = new PrinterDcmProvider())
            {
                foreach (var keyId in keyIds ?? Array.Empty<string>())
                {
                    var key = r.GetKey(keyId);
                    if (key != null)
                    {
                        resultIds.Add(keyId);
                        // Each key is converted to the DCM PKCS#12 form and packed to bytes before
                        // storing.
                        resultKeys.Add(key.ToDcmPkcs12Key().Pack());
                    }
                }
            }
            return Tuple.Create(resultIds.AsEnumerable(), resultKeys.AsEnumerable());
        }

        /// <inheritdoc />
        /*
         * remove cert and key data in task contents
         */
        public override void OnEndTask(Guid instanceId)
        {
            // Ids stay in the contents, but all four byte lists are emptied so the finished
            // instance no longer stores certificate or key data.
            using (var p = new TaskControlProvider())
            {
                var task = p.GetTaskInstance(instanceId);
                var content = JsonConvert.DeserializeObject<DistributeCertificatesTaskDto>(task.Contents);
                content.Adds = Array.Empty<byte[]>();
                content.Dels = Array.Empty<byte[]>();
                content.AddKeys = Array.Empty<byte[]>();
                content.DelKeys = Array.Empty<byte[]>();
                task.Contents = JsonConvert.SerializeObject(content);
                p.UpdateTaskInstance(task);
            }
        }
    }
}
