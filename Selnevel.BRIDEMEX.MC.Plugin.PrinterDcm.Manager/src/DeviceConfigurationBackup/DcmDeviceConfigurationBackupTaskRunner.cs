/*
 * Schedules configuration backups on devices that report DCM support. The task contents
 * deserialize into a DcmBackupSetting, whose command names are expanded through
 * resource/dcm_commands.json. GetSubtaskContent packs that setting with each device's platform
 * into a DcmBackupResultDto. Targets and their DcmAbility resources are cached in
 * DeviceWithResources by GetTargetDevices or MakeBatchTaskInstance, so one of them must run before
 * subtask content is built. MakeBatchTaskInstance also stores the instance, adds subtasks in
 * chunks and closes the task if all have ended; GoFinished clears the cache.
 */
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DcmDeviceConfigurationBackup;
using Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DeviceConfigurationBackup
{

    public class DcmDeviceConfigurationBackupTaskRunner : ScheduleTaskRunner
    {
        private DcmBackupSetting DcmBackupSetting;
        private List<DeviceWithResource> DeviceWithResources; 
        protected override string GetOwnerKlass()
        {
            return "DcmDeviceConfigurationBackup";
        }

        /// <summary>
        /// Blanks the password field before re-serializing the setting; contents that fail to parse
        /// are returned unchanged.
        /// </summary>
        public override string StringifyTaskInstanceContents(string contents)
        {
            try
            {
                DcmBackupSetting setting = JsonConvert.DeserializeObject<DcmBackupSetting>(contents);
                setting._Password = string.Empty;
                return JsonConvert.SerializeObject(setting);
            }
            catch
            {
                return contents;
            }
        }

        public override string GetSubtaskContent(Guid deviceId)
        {
            DcmBackupResultDto dcmBackupResultDto = new DcmBackupResultDto();

            var devicePlatform = DcmAbilityExtension.SelectDevicePlatform(DeviceWithResources, deviceId);

            dcmBackupResultDto.Platform = devicePlatform;
            // The same setting object, with its expanded command list, goes to every device.
            dcmBackupResultDto.BackupSetting = DcmBackupSetting;
            
            return JsonConvert.SerializeObject(dcmBackupResultDto);
        }
        
        public override void ValidateTaskContents()
        {
            this.ValidateTaskContents(this.ScheduledTask);
        }


        
        /// <summary>
        /// Expansion must follow deserialization because AddMultiCommands reads
        /// DcmBackupSetting.DcmCommands. Each call re-parses the raw contents, so calling it again
        /// does not expand the list twice.
        /// </summary>
        public void ValidateTaskContents(ScheduledTask i_task)
        {
            DcmBackupSetting = JsonConvert.DeserializeObject<Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DcmDeviceConfigurationBackup.DcmBackupSetting>(i_task.Contents);
            DcmBackupSetting.DcmCommands = AddMultiCommands();
        }
        public override Guid MakeBatchTaskInstance(ScheduledTask i_task, Guid i_batchTaskId, Guid i_batchTaskInstanceId, string regions = "*")
        {
            TaskInstance taskInstance = i_task.CreateTaskInstance(regions, i_batchTaskInstanceId);
            var targetBases = this.GetBatchTarget(i_batchTaskId, regions);
            var deviceAbility=new DcmAbility()
            {
                IsSupport=true
            };
            DeviceWithResources = targetBases.FilterByAbility<DcmAbility>(deviceAbility.GetDcmAbilityFilter()).ToList();

            // Parsing happens before the instance is stored, so malformed contents throw before
            // anything is written.
            this.ValidateTaskContents(i_task);
            using (var taskControlProvider = new TaskControlProvider())
            {
                taskControlProvider.AddTaskInstance(taskInstance);
            }
            var resources = DeviceWithResources.Select(res => res.DeviceResource).ToList();
            // Linear search per device; a target that did not pass the ability filter gets null.
            Func<Guid, DcmAbility> getAbility = (id) => resources.FirstOrDefault(x => x.DeviceId == id) as DcmAbility;
            Func<DeviceBase, SubtaskInstance> selectSubtask = dev =>
                dev.SelectSubtask(getAbility(dev.DeviceId), taskInstance.InstanceId, () => this.GetSubtaskContent(dev.DeviceId));

            // Subtasks cover every distinct target, not only the filtered ones, and are saved in
            // batches of up to 100, each batch with its own provider.
            foreach (var chunk in targetBases.DistinctByDeviceId().ToList().SliceIntoChunk(100))
            {
                var subtasks = chunk.Select(dev => selectSubtask(dev));
                using (var taskControlProvider = new TaskControlProvider())
                    taskControlProvider.BulkAddSubtaskInstances(subtasks);
            }
            // Runs after all batches are saved, so an instance whose subtasks all ended at once is
            // closed.
            using (var taskControl = new TaskControlProvider())
                taskControl.TaskEndedIfAllSubtaskEnded(taskInstance.InstanceId);

            return taskInstance.InstanceId;
        }

        public override ICollection<DeviceBase> GetTargetDevices()
        {            
            var deviceAbility = new DcmAbility()
            {
                IsSupport = true
            };
            DeviceWithResources = base.GetTargetDevices().FilterByAbility<DcmAbility>(deviceAbility.GetDcmAbilityFilter()).ToList();

            return DeviceWithResources.Select(devWithRes => devWithRes.DeviceBase).ToList();            
        }

        /// <summary>
        /// Empties and drops the cached device list after the base completion steps.
        /// </summary>
        public override void GoFinished()
        {
            base.GoFinished();

            if (DeviceWithResources!=null)
            {
                var count = DeviceWithResources.Count();
                DeviceWithResources.RemoveRange(0, count);
                DeviceWithResources = null;
            }
        }

        /// <summary>
        /// Builds the final command list. A name that is a key in the config's Integrations map is
        /// replaced by that entry's commands, and any other name is kept. For example, with
        /// Integrations {"A": ["x","y"]}, the input ["A","B"] becomes ["x","y","B"].
        /// </summary>
        private List<string> AddMultiCommands()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resource", "dcm_commands.json");
            DcmCommandConfig cmdDc= null;
            try
            {
                cmdDc = JsonConvert.DeserializeObject<DcmCommandConfig>(File.ReadAllText(path));
            }
            catch
            {
                // A missing or unreadable file is swallowed, so every name passes through
                // unexpanded.
                cmdDc = null;
            }
            var commands = new List<string>();
            // Input order is kept and duplicates are not removed.
            foreach (var command in DcmBackupSetting.DcmCommands)
            {
                if (cmdDc != null && cmdDc.Integrations.ContainsKey(command))
                {
                    commands.AddRange(cmdDc.Integrations[command]);
                }
                else
                {
                    commands.Add(command);
                }

            }
            return commands;
        }
    }
}
