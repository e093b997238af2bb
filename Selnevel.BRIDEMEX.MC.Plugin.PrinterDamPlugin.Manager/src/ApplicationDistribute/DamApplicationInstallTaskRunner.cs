/*
 * Schedules installs of licensed printer applications onto devices. Task contents are parsed from
 * JSON, active licenses for the configured application ids are paired with devices, and each
 * device's subtask content is serialized from those pairs plus its IPv4 capability. The pairs live
 * in m_deviceWithApps, which GetTargetDevices or MakeBatchTaskInstance must fill before any
 * subtask content is built, and which GoFinished clears. ValidateTaskContents must run before
 * GetTargetDevices, which reads the parsed contents. The batch path stores the task instance
 * first, then its subtasks in chunks of 100.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Scanner;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Scanner.Model;
using Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Newtonsoft.Json;
using ScannerApplication = Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Scanner.Model.Application;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.ApplicationDistribute
{
    public class DamApplicationInstallTaskRunner : ScheduleTaskRunner
    {
        /// <summary>
        /// Returned by GetOwnerKlass as this runner's owner key.
        /// </summary>
        private const string OWNERCLASS = "DamApplicationInstall";
        /// <summary>
        /// Set only by ValidateTaskContents; GetTargetDevices dereferences it without a null check.
        /// </summary>
        private ApplicationInstallTaskContents m_taskContents;
        /// <summary>
        /// Holds one entry per device and licensed application, so the same device can appear
        /// several times.
        /// </summary>
        private List<DeviceWithApp> m_deviceWithApps;

        public override void ValidateTaskContents()
        {
            if (string.IsNullOrEmpty(ScheduledTask.Contents))
            {
                throw new ScheduleTaskValidateException();
            }
            // Any parse failure is reported only as a validation exception, without the underlying
            // error.
            try
            {
                m_taskContents = JsonConvert.DeserializeObject<ApplicationInstallTaskContents>(this.ScheduledTask.Contents);
            }
            catch (Exception)
            {
                throw new ScheduleTaskValidateException();
            }
        }

        public override ICollection<DeviceBase> GetTargetDevices()
        {
            var devices = base.GetTargetDevices();
            // With selection enabled, an empty device selection is a validation error rather than
            // an empty run.
            if(m_taskContents.TargetSelection && !devices.Any()) throw new ScheduleTaskValidateException();
            using (var nodeProvider = new NodeProvider())
            using (var damProvider = new PrinterDamProvider())
            {
                // ToList runs here so the lazy query, which still calls damProvider for each
                // application, finishes before both providers are disposed.
                m_deviceWithApps = GetDeviceWithApp(m_taskContents.ApplicationSettings, damProvider, nodeProvider).ToList();
                var deviceIds = new HashSet<Guid>(m_deviceWithApps.Select(d => d.DeviceBase.DeviceId).AsEnumerable());
                // The result is the intersection: selected devices A and B with licenses mapped to
                // B and C yield only B.
                if (m_taskContents.TargetSelection && devices.Any())
                    return devices.Where(d => deviceIds.Contains(d.DeviceId)).ToList();
                
                // Without selection every mapped device is returned, once per licensed application
                // it holds.
                return m_deviceWithApps.Select(x => x.DeviceBase).ToList();
            }
        }

        public override string GetSubtaskContent(Guid deviceId)
        {
            // Reads the shared list, so a runner whose list was never filled produces content with
            // an empty application list.
            return JsonConvert.SerializeObject(GetSubtaskContent(deviceId, m_deviceWithApps));
        }

        private InstallApplicationsDto GetSubtaskContent(Guid deviceId, IEnumerable<DeviceWithApp> deviceWithApps)
        {
            // Stays true when the device has no entry, giving content with no applications.
            var canSpeakIpv4 = true;
            var deviceWithApp = deviceWithApps.FirstOrDefault(dev => dev.DeviceBase.DeviceId == deviceId);
            if (deviceWithApp != null)
            {
                canSpeakIpv4 = deviceWithApp.DeviceBase.CanSpeakIpv4();
            }
            // Collects every application paired with the device; entries whose requested version
            // was not found are null.
            var apps = deviceWithApps.Where(dev => dev.DeviceBase.DeviceId == deviceId).Select(dev => dev.Application);
            return new InstallApplicationsDto()
            {
                CanSpeakIpv4 = canSpeakIpv4,
                Applications = apps.ToList()
            };
        }

        public override Guid MakeBatchTaskInstance(ScheduledTask i_task, Guid i_batchTaskId, Guid i_batchTaskInstanceId, string regions = "*")
        {
            var taskInstance = i_task.CreateTaskInstance(regions, i_batchTaskInstanceId);
            var devices = base.GetBatchTarget(i_batchTaskId, regions);

            // Parsed straight from the task, so m_taskContents is not set on this path.
            var runner = JsonConvert.DeserializeObject<ApplicationInstallTaskContents>(i_task.Contents);
            using (var nodeProvider = new NodeProvider())
            using (var damProvider = new PrinterDamProvider())
            {
                // Must be filled before subtasks are built, because each subtask's content is read
                // from this list.
                m_deviceWithApps = GetDeviceWithApp(runner.ApplicationSettings, damProvider, nodeProvider).ToList();
            }

            // The task instance is stored before any of its subtasks.
            using (var provider = new TaskControlProvider()) provider.AddTaskInstance(taskInstance);

            // Each chunk of up to 100 devices gets one bulk insert on a fresh provider; the Select
            // is deferred, so subtasks are built only as they are enumerated.
            foreach (var chunkDevices in devices.SliceIntoChunk(100))
            {
                var subtaskInstances = chunkDevices.Select(dev => MakeBatchSubtaskInstance(dev, taskInstance));
                using (var provider = new TaskControlProvider())
                {
                    provider.BulkAddSubtaskInstances(subtaskInstances);
                }
            }

            return taskInstance.InstanceId;
        }

        private SubtaskInstance MakeBatchSubtaskInstance(DeviceBase device, TaskInstance taskInstance)
        {
            var subtaskInstance = new SubtaskInstance()
            {
                AgentId = device.AgentId,
                InstanceId = taskInstance.InstanceId,
                DeviceId = device.DeviceId,
                Contents = GetSubtaskContent(device.DeviceId)
            };
            // Devices whose Manufacturer is not exactly "Selnevel", or which have no application
            // resources, get a subtask already canceled with a NotSupport error and an end time.
            if (device.Manufacturer != "Selnevel" || !IsDeviceHaveApplication(device.DeviceId))
            {
                var result = new SubtaskResultDTO();
                result.AddCommonError(SubtaskErrorStatus.NotSupport, SubtaskErrorStr.DeviceNotSupportErrorStr);
                subtaskInstance.Result = JsonConvert.SerializeObject(result);
                subtaskInstance.Status = SubtaskInstanceDTO.TaskStatus.CANCELED;
                subtaskInstance.EndedDate = DateTime.UtcNow;
            }

            return subtaskInstance;
        }

        /// <summary>
        /// Opens a new NodeProvider per call, so the batch path makes one resource query per
        /// device.
        /// </summary>
        private static bool IsDeviceHaveApplication(Guid deviceId)
        {
            using (var nodeProvider = new NodeProvider())
            {
                return nodeProvider.GetResources<ScannerApplication>(deviceId).Count() > 0;
            }
        }

        public override void GoFinished()
        {
            base.GoFinished();
            // The list is null unless target devices or a batch instance were built on this
            // runner.
            if (m_deviceWithApps != null)
            {
                var count = m_deviceWithApps.Count();
                m_deviceWithApps.RemoveRange(0, count);
                m_deviceWithApps = null;
            }
        }

        public override string CopyContentsForRecover(string contents)
        {
            var taskContents = JsonConvert.DeserializeObject<ApplicationInstallTaskContents>(contents);
            // Recovered copies always use selection mode, so the recovered run is limited to the
            // devices passed to it.
            taskContents.TargetSelection = true;
            return JsonConvert.SerializeObject(taskContents);
        }

        private IEnumerable<DeviceWithApp> GetDeviceWithApp(ICollection<ApplicationSetting> settings, PrinterDamProvider damProvider,
            NodeProvider nodeProvider)
        {
            var appIds = settings.Select(app => app.Id);
            // Every license is fetched, then only active ones for configured application ids are
            // kept.
            var apps = from lic in damProvider.GetLicenses(null)
                       where appIds.Contains(lic.ApplicationId) && lic.Active
                       select lic;
            // Each merged result carries a DeviceBase and the License that maps it.
            var targetDevices = apps.MergeWithDevice(nodeProvider);
            return from dev in targetDevices
                   let setting = settings.FirstOrDefault(x => x.Id == dev.License.ApplicationId)
                   select new DeviceWithApp()
                   {
                       DeviceBase = dev.DeviceBase,
                       Application = CreateAppDto(setting, damProvider, dev.License.LogicalPath)
                   };
        }

        private ApplicationDto CreateAppDto(ApplicationSetting setting, PrinterDamProvider provider, string licPath)
        {
            // Looks up the exact requested version; when none exists the pair keeps a null
            // application.
            var application = provider.GetApplication(setting.Id, setting.Version);
            if(application != null)
            {
                return new ApplicationDto()
                {
                    ApplicationId = application.Id,
                    Version = application.Version,
                    Type = (ApplicationDto.ApplicationType)application.Type,
                    LogicalPathOfLicense = licPath,
                    LogicalPathOfApp = application.GetLogicalPath(),
                    NeedStart = setting.NeedStart
                };
            }
            return null;
        }

        /// <summary>
        /// Pairs every given device with every setting that has an unmapped wildcard license; two
        /// devices and three such settings give six entries.
        /// </summary>
        private IEnumerable<DeviceWithApp> GetNotMappingApp(ICollection<ApplicationSetting> settings, IEnumerable<DeviceBase> devices, PrinterDamProvider damProvider)
        {
            var lics = GetNotMappingLicense(settings, damProvider);
            var appIds = lics.Select(lic => lic.ApplicationId).ToList();
            return from device in devices
                   from setting in settings.Where(set => appIds.Contains(set.Id))
                   select new DeviceWithApp
                   {
                       DeviceBase = device,
                       Application = CreateAppDto(setting, damProvider, lics.FirstOrDefault(lic => lic.ApplicationId == setting.Id)?.LogicalPath)
                   };
        }

        private ICollection<License> GetNotMappingLicense(ICollection<ApplicationSetting> settings, PrinterDamProvider damProvider)
        {
            var appIds = settings.Select(app => app.Id);
            var apps = from lic in damProvider.GetLicenses(null)
                       where appIds.Contains(lic.ApplicationId) && lic.Active
                       select lic;

            // A license counts as unmapped when one of its serial numbers is "*" and it lists no
            // device ids and no group ids.
            return apps.Where(s => s.SerialNos.Any(serialNo => serialNo == "*")).Where(l => (l.DeviceIds == null || l.DeviceIds.Count == 0) && (l.GroupIds == null || l.GroupIds.Count == 0)).ToList();
        }
        
        protected override string GetOwnerKlass()
        {
            return OWNERCLASS;
        }
    }
}
