/*
 * Builds security-policy monitor tasks that compare devices with a master policy. The master is
 * loaded from the database by the MasterId in the task contents. Devices pass an SPAbility filter
 * built with SecurityPolicySupport set to Support. Each device's subtask content combines the
 * task's notification and revise settings, the master, the device platform, and the ChangedCount
 * from its newest security policy log. MakeBatchTaskInstance holds the master in a local variable,
 * while the scheduled path stores it in MasterPolicyBase during ValidateTaskContents. Both paths
 * share DeviceWithResources, which GoFinished drops.
 */
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner;
using Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SecurityPolicyMonitor
{
    public class SecurityPolicyMonitorTaskRunner : ScheduleTaskRunner
    {
        private const string OWNERCLASS = "SecurityPolicyMonitor";

        /// <summary>
        /// The master used by the scheduled path, set in ValidateTaskContents. It is null when the
        /// contents cannot be parsed, MasterId is not a Guid, or no master exists.
        /// </summary>
        public SecurityPolicyBase MasterPolicyBase { get; set; }

        /// <summary>
        /// Only _Password is blanked. On any failure the contents are returned unchanged.
        /// </summary>
        public override string StringifyTaskInstanceContents(string contents)
        {
            try
            {
                var setting = JsonConvert.DeserializeObject<MasterSetting>(contents);
                setting._Password = string.Empty;
                return JsonConvert.SerializeObject(setting);
            }
            catch
            {
                return contents;
            }
        }

        /// <summary>
        /// Filtered devices with their resources. GetSubTaskContents reads each device's platform
        /// from this list.
        /// </summary>
        List<DeviceWithResource> DeviceWithResources;

        public override Guid MakeBatchTaskInstance(ScheduledTask i_task, Guid i_batchTaskId, Guid i_batchTaskInstanceId, string regions = "*")
        {
            var taskInstance = i_task.CreateTaskInstance(regions, i_batchTaskInstanceId);
            var taskBoundaryTargetDevices = GetBatchTarget(i_batchTaskId, regions);
            var ability = new SPAbility() { SecurityPolicySupport = SpSupport.Support.ToString() };

            DeviceWithResources = taskBoundaryTargetDevices
                .FilterByAbility<SPAbility>(ability.GetSpAbilityFilter())
                .ToList();

            // The master is loaded once and shared by every subtask in the batch. A null master is
            // not rejected here; it goes into the content as is.
            var masterPolicyBase = GetMaster(i_task.Contents);

            using (var tcp = new TaskControlProvider())
            {
                tcp.AddTaskInstance(taskInstance);
            }
            var resources = DeviceWithResources.Select(res => res.DeviceResource).ToList();

            Func<Guid, SPAbility> getAbility = id => resources.FirstOrDefault(x => x.DeviceId == id) as SPAbility;
            // Every distinct target device gets a subtask, in chunks of 100. Devices outside the
            // filter are given a null ability.
            Func<DeviceBase, SubtaskInstance> selectSubtask = dev => dev.SelectSubtask(getAbility(dev.DeviceId), taskInstance.InstanceId, () => GetSubTaskContents(dev.DeviceId, masterPolicyBase, i_task));

            foreach (var deviceChunk in taskBoundaryTargetDevices.DistinctByDeviceId().ToList().SliceIntoChunk(100))
            {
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

        protected override string GetOwnerKlass()
        {
            return OWNERCLASS;
        }

        public override string GetSubtaskContent(Guid deviceId)
        {
            return GetSubTaskContents(deviceId, MasterPolicyBase, ScheduledTask);
        }

        /// <summary>
        /// GetMaster catches its own exceptions, so bad contents leave MasterPolicyBase null
        /// instead of throwing a validation error.
        /// </summary>
        public override void ValidateTaskContents()
        {
            MasterPolicyBase = GetMaster(ScheduledTask.Contents);
        }

        public override System.Collections.Generic.ICollection<DeviceBase> GetTargetDevices()
        {
            var ability = new SPAbility() { SecurityPolicySupport = SpSupport.Support.ToString() };

            DeviceWithResources = base.GetTargetDevices()
                .FilterByAbility<SPAbility>(ability.GetSpAbilityFilter())
                .ToList();

            return DeviceWithResources.Select(devWithRes => devWithRes.DeviceBase).ToList();
        }

        /// <summary>
        /// DesiredCount is null when the device has no security policy log.
        /// </summary>
        private string GetSubTaskContents(Guid deviceId, SecurityPolicyBase masterPolicyBase, ScheduledTask i_task)
        {
            var securityPolicyLogDto = GetSecurityPolicyLog(deviceId);
            var platform = DeviceWithResources.SelectDevicePlatform(deviceId);
            // The task contents are parsed again for every device, so Password and the
            // notification settings always come straight from the task.
            var setting = JsonConvert.DeserializeObject<MasterSetting>(i_task.Contents);

            return JsonConvert.SerializeObject(new SecurityPolicyAuditResultDto
            {
                NeedRevise = setting.NeedRevise,
                Password = setting._Password,
                EnableMailNotification = setting.EnableMailNotification,
                NotificationSettings = setting.NotificationSettings,
                DesiredCount = securityPolicyLogDto?.ChangedCount,
                Master = masterPolicyBase,
                Platform = platform
            });
        }

        /// <summary>
        /// Any failure returns null: unparseable JSON, a null MasterId (the Guid constructor
        /// throws), a malformed one such as "x1" (FormatException), or a database error.
        /// </summary>
        private SecurityPolicyBase GetMaster(string taskContents)
        {
            SecurityPolicyBase securityPolicyMasterDto = null;
            try
            {
                var masterSetting = JsonConvert.DeserializeObject<MasterSetting>(taskContents);
                var masterId = new Guid(masterSetting.MasterId);
                using (var db = new PrinterDcmProvider())
                {
                    var spMaster = db.GetSecurityPolicyMaster(masterId);
                    if (spMaster != null)
                    {
                        securityPolicyMasterDto = new SecurityPolicyBase();
                        securityPolicyMasterDto.CopyFrom(spMaster);
                    }
                }
            }
            catch
            {
                return null;
            }
            return securityPolicyMasterDto;
        }

        /// <summary>
        /// The log with the latest LoggedUntil wins. For example, with logs ending at t1 &lt; t2,
        /// the t2 log's ChangedCount and LoggedUntil are used. The method returns null when no logs
        /// exist.
        /// </summary>
        private SecurityPolicyLogDto GetSecurityPolicyLog(Guid deviceId)
        {
            SecurityPolicyLogDto retValue = null;
            using (var db = new PrinterDcmProvider())
            {
                var securityPolicyLogs = db.GetSecuritPolicyLogs(deviceId);
                var securityPolicyLog = securityPolicyLogs?.OrderByDescending(p => p.LoggedUntil).FirstOrDefault();
                if (securityPolicyLog != null)
                {
                    retValue = new SecurityPolicyLogDto
                    {
                        ChangedCount = securityPolicyLog.ChangedCount,
                        LoggedAt = securityPolicyLog.LoggedUntil
                    };
                    retValue.CopyFrom(securityPolicyLog);
                }
            }
            return retValue;
        }

        /// <summary>
        /// The device list is emptied and released after the base finish, so a later run must
        /// rebuild it through GetTargetDevices or MakeBatchTaskInstance.
        /// </summary>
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
