/*
 * Selects and prepares devices for a task that removes certificates and keys. Target devices are
 * those that currently hold any certificate or key listed for deletion, limited to the task's
 * regions. Unless UseLinkedDevices is set, they are also intersected with the base targets that
 * have certificate ability. The devices are reloaded and passed once more through the base ability
 * filter. Subtasks for devices from another manufacturer, or with an unknown platform, are created
 * already failed.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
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
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DistributeCertificates
{
    /// <summary>
    /// manage remove cert to devices
    /// </summary>
    public class RemoveCertificatesTaskRunner : DistributeCertificatesTaskRunner
    {
        protected override string GetOwnerKlass()
        {
            // Owner class name returned to the task framework for this runner.
            return "RemoveCertificates";
        }

        /// <summary>
        /// get devices from selected region
        /// filter with certs in this task
        /// </summary>
        /// <returns></returns>
        public override ICollection<DeviceBase> GetTargetDevices()
        {
            // Region ids stay empty when the task applies to any region.
            IEnumerable<Guid> regionIds = Array.Empty<Guid>();
            if (!ScheduledTask.AnyRegion)
            {
                using (var taskControlProvider = new TaskControlProvider())
                {
                    regionIds = taskControlProvider.GetTaskRegionIds(ScheduledTask.TaskId);
                }
            }
            // No region restriction means a null query, so the lookups below search every device.
            var baseQuery = ScheduledTask.AnyRegion
                ? null
                : RegionUtils.MergeRegionFilter((Query) null, regionIds);

            // filter relevant devices
            var deviceIds = GetDevicesHaveDels(TaskContents, baseQuery);
            // only linked device can manage cert, intersect with linked devices
            if (!TaskContents.UseLinkedDevices)
            {
                // filter out no cert ability device
                deviceIds.IntersectWith(base.GetTargetDevices().Where(d=> DcmAbility.HasCertAbility(d.DeviceId)).Select(d => d.DeviceId));
            }

            // get devices with updated properties
            IEnumerable<DeviceBase> devices;
            // Devices are fetched again by id so the returned objects carry current properties.
            using (var dmProvider = new NodeProvider())
            {
                devices = dmProvider.GetDevices(deviceIds, true).ToList();
            }

            // Applies the certificate-ability filter a second time, to the reloaded devices.
            return FilterTargetDevices(devices);
        }

        /// <summary>
        /// get devices blongs to region, has cert or key in delids
        /// </summary>
        /// <param name="taskContents">cert ids, key ids for delete</param>
        /// <param name="query">region query</param>
        /// <returns>device ids</returns>
        private HashSet<Guid> GetDevicesHaveDels(DistributeCertificatesTaskDto taskContents, Query query)
        {
            HashSet<Guid> deviceIds;
            using (var dcmProvider = new PrinterDcmProvider())
            {
                // Unites the holders of each listed certificate, e.g. cert A on {d1,d2} and cert B
                // on {d2,d3} gives {d1,d2,d3}.
                deviceIds = taskContents.DelIds.Aggregate(new HashSet<Guid>(), (set, certid) =>
                {
                    set.UnionWith(dcmProvider.GetDevicesHaveCert(certid, query).Select(d => d.DeviceId));
                    return set;
                });
                // Key ids are looked up through the same GetDevicesHaveCert call and added to the
                // same set.
                deviceIds.UnionWith(taskContents.DelKeyIds.Aggregate(new HashSet<Guid>(), (set, keyid) =>
                {
                    set.UnionWith(dcmProvider.GetDevicesHaveCert(keyid, query).Select(d => d.DeviceId));
                    return set;
                }));
            }
            return deviceIds;
        }


        /// <summary>
        /// This override does not repeat the base certificate-ability check; instead it rejects
        /// devices by manufacturer and platform.
        /// </summary>
        protected override SubtaskInstance CreateSubtaskInstance(DistributeCertificatesTaskDto taskContents,
            TaskInstance taskInstance,DeviceBase device)
        {
            var inst = new SubtaskInstance
            {
                AgentId = device.AgentId,
                InstanceId = taskInstance.InstanceId,
                DeviceId = device.DeviceId,
            };
            // Content is built for every device, including those whose subtask is failed below.
            var subtaskDto = MakeSubtaskContent(device.DeviceId);
            inst.Contents = JsonConvert.SerializeObject(subtaskDto);

            // This exact, case-sensitive comparison runs first, so a device from another
            // manufacturer with an unknown platform reports DeviceNotSupportErrorStr rather than
            // PlatformNotSupportErrorStr.
            if (device.Manufacturer != "Selnevel")
            {
                var result = new SubtaskResultDTO();
                result.AddCommonError(SubtaskErrorStatus.NotSupport, SubtaskErrorStr.DeviceNotSupportErrorStr);
                inst.Result = JsonConvert.SerializeObject(result);
                inst.Status = SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED;
                inst.EndedDate = DateTime.UtcNow;
            }
            else if (subtaskDto.DevicePlatform == DevicePlatform.UNKNOWN)
            {
                // UNKNOWN here means MakeSubtaskContent found no parsable platform for the device.
                var result = new SubtaskResultDTO();
                result.AddCommonError(SubtaskErrorStatus.NotSupport, SubtaskErrorStr.PlatformNotSupportErrorStr);
                inst.Result = JsonConvert.SerializeObject(result);
                inst.Status = SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED;
                inst.EndedDate = DateTime.UtcNow;
            }
            return inst;
        }
    }
}
