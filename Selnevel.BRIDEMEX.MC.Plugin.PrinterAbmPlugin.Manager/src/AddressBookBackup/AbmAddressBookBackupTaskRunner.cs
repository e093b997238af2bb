/*
 * Runs address book backup tasks only on devices whose stored AbmAbility marks them as supported.
 * ValidateTaskContents parses the task contents into the AddressBookBackup field. GetTargetDevices
 * or MakeBatchTaskInstance fills DeviceWithResources with the supported devices and their
 * abilities. GetSubtaskContent reads both fields to build each device's JSON with its platform, so
 * both steps must have run first. GoFinished empties and drops the cached list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.AbilityAcquire.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.AddressBookBackup
{
    public class AbmAddressBookBackupTaskRunner : ScheduleTaskRunner
    {
        /// <summary>
        /// Shared template for every subtask; GetSubtaskContent overwrites its DevicePlatform per
        /// device and serializes it at once, so the field keeps only the last device's platform.
        /// </summary>
        private AddressBookBackupDto AddressBookBackup;
        private List<DeviceWithResource> DeviceWithResources;
        private readonly string OWNERCLASS = "AbmAddressBookBackup";

        protected override string GetOwnerKlass()
        {
            return OWNERCLASS;
        }

        public override string StringifyTaskInstanceContents(string contents)
        {
            try
            {
                AddressBookBackupDto taskParam = JsonConvert.DeserializeObject<AddressBookBackupDto>(contents);
                taskParam._Password = string.Empty; //do not persist plain password
                return JsonConvert.SerializeObject(taskParam, new Newtonsoft.Json.Converters.StringEnumConverter()); // leave password key there for db column consistency
            }
            catch
            {
                // Contents that do not parse as the DTO are returned unchanged.
                return contents;
            }
        }

        public override void GoFinished()
        {
            base.GoFinished();

            if (DeviceWithResources != null)
            {
                int count = DeviceWithResources.Count();
                DeviceWithResources.RemoveRange(0, count);
                DeviceWithResources = null;
            }
        }

        public override Guid MakeBatchTaskInstance(ScheduledTask i_task, Guid i_batchTaskId, Guid i_batchTaskInstanceId, string regions = "*")
        {
            ValidateTaskContents(i_task);
            ICollection<DeviceBase> devs = GetBatchTarget(i_batchTaskId, regions);

            // An ability with IsSupport true serves as the filter template, so only supported
            // devices and their resources are kept.
            var filterAbility = new AbmAbility { IsSupport = true };
            DeviceWithResources =
                devs.FilterByAbility<AbmAbility>(AbmAbilityExtension.GetAbmAbilityFilter(filterAbility)).ToList();

            List<DeviceResource> resources =
                DeviceWithResources.Select(res => res.DeviceResource).ToList();

            // Looks up a device's ability among the filtered resources; a device outside that set
            // gives null.
            Func<Guid, AbmAbility> callback = id => resources.FirstOrDefault(x => x.DeviceId == id) as AbmAbility;
            TaskInstance taskInstance;
            using (var tcProvider = new TaskControlProvider())
            {
                taskInstance = i_task.CreateTaskInstance(regions, i_batchTaskInstanceId);
                tcProvider.AddTaskInstance(taskInstance);
            }
            var taskInstanceId = taskInstance.InstanceId;

            // Every distinct device from devs, not only the filtered ones, is split into chunks of
            // 100, each stored by its own provider; for example, 250 devices give bulk inserts of
            // 100, 100 and 50.
            var chunks = devs.DistinctByDeviceId().ToList().SliceIntoChunk(100);
            foreach (IEnumerable<DeviceBase> chunk in chunks)
            {
                IEnumerable<SubtaskInstance> subtasksToAdd = chunk.Select(dev => dev.SelectSubtask(taskInstanceId, callback, () => GetSubtaskContent(dev.DeviceId)));
                using(var tcProvider = new TaskControlProvider())
                {
                    tcProvider.BulkAddSubtaskInstances(subtasksToAdd);
                }
            }
            // Checked once, after all chunks are stored, so the task can be ended when every
            // subtask has already ended.
            using (var tcProvider = new TaskControlProvider())
            {
                tcProvider.TaskEndedIfAllSubtaskEnded(taskInstanceId);
            }
            return taskInstanceId;
        }

        public override ICollection<DeviceBase> GetTargetDevices()
        {
            var filterAbility = new AbmAbility { IsSupport = true };
            DeviceWithResources =
                base.GetTargetDevices().FilterByAbility<AbmAbility>(AbmAbilityExtension.GetAbmAbilityFilter(filterAbility)).ToList();

            var result = DeviceWithResources.Select(dev => dev.DeviceBase).ToList();
            return result;
        }

        public override void ValidateTaskContents()
        {
            ValidateTaskContents(ScheduledTask);
        }

        #region private methods

        /// <summary>
        /// Empty or unparsable contents raise ScheduleTaskValidateException; on success the parsed
        /// DTO is kept for GetSubtaskContent.
        /// </summary>
        private void ValidateTaskContents(ScheduledTask i_task)
        {
            if (string.IsNullOrEmpty(i_task.Contents))
            {
                throw new ScheduleTaskValidateException();
            }

            try
            {
                AddressBookBackup = JsonConvert.DeserializeObject<AddressBookBackupDto>(i_task.Contents);
            }
            catch (Exception)
            {
                throw new ScheduleTaskValidateException();
            }
        }

        public override string GetSubtaskContent(Guid deviceId)
        {
            // set devicePlatForm
            AbmAbility foundDevice = DeviceWithResources.Select(x => x.DeviceResource).FirstOrDefault(res => res.DeviceId.Equals(deviceId)) as AbmAbility;

            // Enum.TryParse accepts a defined name such as the one AbmAbility stores; a missing
            // device or an unparsable name falls back to the enum value 4.
            if (foundDevice != null && Enum.TryParse(foundDevice.DevicePlatform, out DevicePlatform devicePlatForm))
            {
                AddressBookBackup.DevicePlatform = devicePlatForm;
            }
            else
            {
                AddressBookBackup.DevicePlatform = (DevicePlatform)4;
            }

            return JsonConvert.SerializeObject(AddressBookBackup);
        }

        #endregion
    }
}
