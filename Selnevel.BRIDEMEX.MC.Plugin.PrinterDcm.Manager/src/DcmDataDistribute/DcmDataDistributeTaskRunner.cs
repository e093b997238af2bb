/*
 * Schedules distribution of one stored DCM data file to devices that report DCM support. Targets
 * are filtered by DcmAbility and cached in DeviceWithResources. The task's JSON contents resolve
 * through PrinterDcmProvider into a single DcmDataDistributeDto, and GetSubtaskContent stamps each
 * device's platform onto it before serializing. MakeBatchTaskInstance runs this whole flow itself:
 * it stores the instance, adds subtasks in chunks, and closes the task if every subtask has
 * already ended. GoFinished clears the cache.
 */
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DcmDataDistribute;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DcmDataDistribute
{
    public class DcmDataDistributeTaskRunner : ScheduleTaskRunner
    {
        /// <summary>
        /// Filled by GetTargetDevices or MakeBatchTaskInstance, and read by GetSubtaskContent, so
        /// one of them must run first.
        /// </summary>
        private List<DeviceWithResource> DeviceWithResources;
        /// <summary>
        /// One instance is shared by all devices; each GetSubtaskContent call overwrites Platform
        /// and serializes it right away.
        /// </summary>
        private DcmDataDistributeDto dcmDataFile = new DcmDataDistributeDto();

        protected override string GetOwnerKlass()
        {
            return "DcmDataDistribute";
        }

        public override string GetSubtaskContent(Guid deviceId)
        {
            var devicePlatform = DcmAbilityExtension.SelectDevicePlatform(DeviceWithResources, deviceId);

            dcmDataFile.Platform = devicePlatform;            

            return JsonConvert.SerializeObject(dcmDataFile);
        }
        

        public override void ValidateTaskContents()
        {
            var setting = GetSetting(ScheduledTask.Contents);
            // Replaces the shared DTO with the data named by the setting's id.
            dcmDataFile = GetDcmDataFiles(setting);
        }

        public override ICollection<Node.Model.DeviceBase> GetTargetDevices()
        {
            var deviceAbility=new DcmAbility()
            {
                IsSupport=true
            };
            DeviceWithResources = base.GetTargetDevices().FilterByAbility<DcmAbility>(deviceAbility.GetDcmAbilityFilter()).ToList();
            return DeviceWithResources.Select(devWithRes => devWithRes.DeviceBase).ToList();
        }
        

        public override Guid MakeBatchTaskInstance(ScheduledTask i_task, Guid i_batchTaskId, Guid i_batchTaskInstanceId, string regions = "*")
        {
            TaskInstance taskInstance = i_task.CreateTaskInstance(regions, i_batchTaskInstanceId);

            var targetBases = this.GetBatchTarget(i_batchTaskId, regions);

            var deviceAbility = new DcmAbility()
            {
                IsSupport = true
            };
            DeviceWithResources = targetBases.FilterByAbility<DcmAbility>(deviceAbility.GetDcmAbilityFilter()).ToList();
            // Runs before the instance is stored, so malformed contents throw
            // ScheduleTaskValidateException before anything is written.
            dcmDataFile = GetDcmDataFiles(GetSetting(i_task.Contents));

            using (var taskControlProvider = new TaskControlProvider())
            {
                taskControlProvider.AddTaskInstance(taskInstance);
            }
            var resources = DeviceWithResources.Select(res => res.DeviceResource).ToList();
            // Linear search per device; a target that did not pass the ability filter gets null.
            Func<Guid, DcmAbility> getAbility = (id) => resources.FirstOrDefault(x => x.DeviceId == id) as DcmAbility;
            Func<Node.Model.DeviceBase, TaskControl.Model.SubtaskInstance> selectSubtask = dev =>
                dev.SelectSubtask(getAbility(dev.DeviceId), taskInstance.InstanceId, () => this.GetSubtaskContent(dev.DeviceId));

            // Subtasks are built for every distinct target, not only the filtered ones, and saved
            // in batches of up to 100. For example, 250 devices become batches of 100, 100 and 50,
            // each with its own provider.
            foreach (var chunk in targetBases.DistinctByDeviceId().ToList().SliceIntoChunk(100))
            {
                // Select is lazy, so each device's subtask content is built while
                // BulkAddSubtaskInstances enumerates the batch.
                var subtasks = chunk.Select(dev => selectSubtask(dev));
                using (var taskControlProvider = new TaskControlProvider())
                    taskControlProvider.BulkAddSubtaskInstances(subtasks);
            }
            // Runs after all batches are saved, so an instance whose subtasks all ended
            // immediately is marked ended.
            using (var taskControl = new TaskControlProvider())
                taskControl.TaskEndedIfAllSubtaskEnded(taskInstance.InstanceId);

            return taskInstance.InstanceId;
        }

        private DcmDataDistributeDto GetDcmDataFiles(DcmDataDistributeSetting setting)
        {
            DcmData dcmData;
            using (PrinterDcmProvider provider = new PrinterDcmProvider())
            {
                dcmData = provider.GetDcmData(setting.Id);
            }

            // An unknown id yields an empty DTO rather than an error, so the subtasks carry no
            // path, password or category.
            if (dcmData == null)
                return new DcmDataDistributeDto();

            return new DcmDataDistributeDto()
            {
                Password=dcmData.Password,
                LogicalPath = dcmData.LogicalPath,
                CommandCategory = dcmData.CommandCategory
            };
        }

        /// <summary>
        /// Any deserialization failure is logged and rethrown as ScheduleTaskValidateException,
        /// which callers treat as invalid task contents.
        /// </summary>
        private DcmDataDistributeSetting GetSetting(string content)
        {
            DcmDataDistributeSetting setting = null;
            try
            {
                setting= JsonConvert.DeserializeObject<DcmDataDistributeSetting>(content);
            }
            catch (Exception ee)
            {
                Logger.Warn(ee);
                throw new ScheduleTaskValidateException();
            }            
            return setting;
        }

        /// <summary>
        /// Empties and drops the cached device list after the base completion steps, so later calls
        /// start with no stale targets.
        /// </summary>
        public override void GoFinished()
        {
            base.GoFinished();

            if (DeviceWithResources != null)
            {
                var count = DeviceWithResources.Count();
                DeviceWithResources.RemoveRange(0, count);
                DeviceWithResources = null;
            }
        }
    }
}
