/*
 * Builds change-password tasks for devices that pass an SPAbility filter built with
 * SecurityPolicySupport set to Support, and gives each device subtask content from one parsed
 * SecurityPolicyChangePasswordDto. MakeBatchTaskInstance runs a whole batch by itself, while
 * GetTargetDevices, ValidateTaskContents and GetSubtaskContent serve the base runner's scheduled
 * run. Both paths share the DeviceWithResources and ChangePasswordDto fields, so GetSubtaskContent
 * needs a prior device lookup and a successful validation to have set them.
 * StringifyTaskInstanceContents blanks both passwords for display, and GoFinished drops the device
 * list.
 */
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicyChangePassword;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner;
using Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SecurityPolicyChangePassword
{
    public class SecurityPolicyChangePasswordTaskRunner : ScheduleTaskRunner
    {
        private const string OWNERCLASS = "SecurityPolicyChangePassword";

        /// <summary>
        /// If deserializing fails or the DTO comes back null, the resulting exception is caught and
        /// the contents are returned exactly as given.
        /// </summary>
        public override string StringifyTaskInstanceContents(string contents)
        {
            try
            {
                var dto = JsonConvert.DeserializeObject<SecurityPolicyChangePasswordDto>(contents);
                dto._CurrentPassword = string.Empty;
                dto._NewPassword = string.Empty;
                return JsonConvert.SerializeObject(dto);
            }
            catch
            {
                return contents;
            }
        }

        /// <summary>
        /// Steps: create the instance, filter the batch targets, validate, store the instance, add
        /// subtasks in chunks of 100, then close the task if every subtask has already ended.
        /// </summary>
        public override Guid MakeBatchTaskInstance(ScheduledTask i_task, Guid i_batchTaskId, Guid i_batchTaskInstanceId, string regions = "*")
        {
            var taskInstance = i_task.CreateTaskInstance(regions, i_batchTaskInstanceId);
            var taskBoundaryTargetDevices = GetBatchTarget(i_batchTaskId, regions);
            var ability = new SPAbility() { SecurityPolicySupport = SpSupport.Support.ToString() };

            DeviceWithResources = taskBoundaryTargetDevices
                .FilterByAbility<SPAbility>(ability.GetSpAbilityFilter())
                .ToList();

            // Validation runs before AddTaskInstance, so empty or unparseable contents throw
            // ScheduleTaskValidateException before anything is stored. It also sets the
            // ChangePasswordDto that GetSubtaskContent reads.
            ValidateTaskContents(i_task);

            using (var tcp = new TaskControlProvider())
            {
                tcp.AddTaskInstance(taskInstance);
            }
            var resources = DeviceWithResources.Select(res => res.DeviceResource).ToList();

            // Devices removed by the ability filter have no entry in resources, so they get a null
            // ability here.
            Func<Guid, SPAbility> getAbility = id => resources.FirstOrDefault(x => x.DeviceId == id) as SPAbility;
            Func<DeviceBase, SubtaskInstance> selectSubtask = dev => dev.SelectSubtask(getAbility(dev.DeviceId), taskInstance.InstanceId, () => GetSubtaskContent(dev.DeviceId));

            // Subtasks are built for every distinct target device, not only the filtered ones. For
            // example, 250 devices give chunks of 100, 100 and 50, each written through its own
            // provider.
            foreach (var deviceChunk in taskBoundaryTargetDevices.DistinctByDeviceId().ToList().SliceIntoChunk(100))
            {
                // Select is lazy, so no subtask or content is built until the sequence is
                // enumerated.
                var subtaskInstances = deviceChunk.Select(dev => selectSubtask(dev));
                using (var tcp = new TaskControlProvider())
                {
                    tcp.BulkAddSubtaskInstances(subtaskInstances);
                }
            }

            using (var tcp = new TaskControlProvider())
            {
                tcp.TaskEndedIfAllSubtaskEnded(taskInstance.InstanceId);
            }

            return taskInstance.InstanceId;
        }

        /// <summary>
        /// Filtered devices with their resources. This is set by MakeBatchTaskInstance or
        /// GetTargetDevices and read by GetSubtaskContent.
        /// </summary>
        private List<DeviceWithResource> DeviceWithResources;

        /// <summary>
        /// A single shared instance: each GetSubtaskContent call overwrites its Platform and
        /// IsSupport before serializing it.
        /// </summary>
        private SecurityPolicyChangePasswordDto ChangePasswordDto;
        protected override string GetOwnerKlass()
        {
            return OWNERCLASS;
        }

        public override ICollection<DeviceBase> GetTargetDevices()
        {
            var ability = new SPAbility() { SecurityPolicySupport = SpSupport.Support.ToString() };

            DeviceWithResources = base.GetTargetDevices()
                .FilterByAbility<SPAbility>(ability.GetSpAbilityFilter())
                .ToList();

            return DeviceWithResources.Select(devWithRes => devWithRes.DeviceBase).ToList();
        }

        public override void ValidateTaskContents()
        {
            ValidateTaskContents(ScheduledTask);
        }

        private void ValidateTaskContents(ScheduledTask i_task)
        {
            if (string.IsNullOrEmpty(i_task.Contents))
            {
                throw new ScheduleTaskValidateException();
            }

            try
            {
                ChangePasswordDto = JsonConvert.DeserializeObject<SecurityPolicyChangePasswordDto>(i_task.Contents);
            }
            catch (Exception)
            {
                throw new ScheduleTaskValidateException();
            }
        }

        /// <summary>
        /// A device with no resource, or with a DevicePlatform that does not parse as the enum (for
        /// example "abc"), gets Platform UNKNOWN and IsSupport false.
        /// </summary>
        public override string GetSubtaskContent(Guid deviceId)
        {
            var policy = DeviceWithResources.Select(res => res.DeviceResource).FirstOrDefault(x => x.DeviceId == deviceId) as SPAbility;

            if (policy == null || !Enum.TryParse(policy.DevicePlatform, out DevicePlatform platform))
            {
                ChangePasswordDto.Platform = DevicePlatform.UNKNOWN;
                ChangePasswordDto.IsSupport = false;
            }
            else
            {
                ChangePasswordDto.Platform = platform;
                ChangePasswordDto.IsSupport = policy.SecurityPolicySupport == SpSupport.Support.ToString();
            }
            return JsonConvert.SerializeObject(ChangePasswordDto);
        }

        public override void GoFinished()
        {
            base.GoFinished();

            if (DeviceWithResources != null)
            {
                var cnt = DeviceWithResources.Count();
                DeviceWithResources.RemoveRange(0, cnt);
                DeviceWithResources = null;
            }
        }
    }
}
