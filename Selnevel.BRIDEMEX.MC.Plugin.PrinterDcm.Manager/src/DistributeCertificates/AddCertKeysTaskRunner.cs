/*
 * Runs a task that adds certificate keys to devices, limited to the task's regions.
 * ValidateTaskContents rejects contents with no keys, resolves Regions and fills a one-time device
 * cache. GetDevicesAssociatedWithKeys builds that cache under a lock: devices linked to each add
 * key, plus devices holding each delete key, with a per-key device map on the side.
 * GetTargetDevices and CreateSubtaskInstance read the cache and the map, and each subtask gets
 * only the add keys linked to its own device. Regions must be set by ValidateTaskContents or
 * MakeBatchTaskInstance before either of those runs, and GoFinished discards the map.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DistributeCertificates;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selnevel.BRIDEMEX.MC.TaskControl;

using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner;
using Selnevel.BRIDEMEX.MC.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DistributeCertificates
{
    public class AddCertKeysTaskRunner : DistributeCertificatesTaskRunner
    {
        /// <inheritdoc />
        protected override string GetOwnerKlass() { return "AddCertKeys"; }

        /// <summary>
        /// Key id to the devices linked to that key, filled only while the device cache is first
        /// built. A key missing here counts as linked to no device.
        /// </summary>
        private IDictionary<string, HashSet<Guid>> m_mapKeyIdToDeviceIds = new Dictionary<string, HashSet<Guid>>();

        /// <summary>
        /// Set by ValidateTaskContents or MakeBatchTaskInstance. GetTargetDevices and
        /// CreateSubtaskInstance read Regions.RegionIds, so one of those two must run first.
        /// </summary>
        private ManagerCore.Region.RegionUtils.Regions Regions;
        /// <summary>
        /// Device cache: null until GetDevicesAssociatedWithKeys first runs, then that same set is
        /// returned on every call.
        /// </summary>
        private HashSet<Guid> AssociatedDevices;

        protected override DistributeCertificatesSubtaskRequestDto MakeSubtaskContent(Guid deviceId)
        {
            return MakeSubtaskContent(TaskContents, deviceId);
        }

        private DistributeCertificatesSubtaskRequestDto 
            MakeSubtaskContent(DistributeCertificatesTaskDto taskContents, Guid deviceId)
        {
            DistributeCertificatesSubtaskRequestDto requestDto = base.MakeSubtaskContent(deviceId);
            // A null AddKeyIds list is treated as empty, so the request carries an empty AddKeyIds
            // list.
            var addKeyIds = taskContents.AddKeyIds ?? new string[] { };
            // Example: keys [k1, k2] with the map holding k1 -> {d1} and k2 -> {d2} gives [k1] for
            // device d1 and [] for a device found in neither set.
            requestDto.AddKeyIds = addKeyIds.Where(kid => IsKeyAssociatedWithDevice(kid, deviceId)).ToList();
            return requestDto;
        }

        private bool IsKeyAssociatedWithDevice(string kid, Guid deviceId)
        {
            // False when the key has no entry, so keys left out of the map never reach any device.
            return m_mapKeyIdToDeviceIds.TryGetValue(kid, out HashSet<Guid> deviceHash) && deviceHash.Contains(deviceId);
        }

        /// <inheritdoc />
        public override void ValidateTaskContents()
        {
            base.ValidateTaskContents();

            DistributeCertificatesTaskDto taskContents = JsonConvert.DeserializeObject<DistributeCertificatesTaskDto>(ScheduledTask.Contents);
            DistributeCertificatesTaskDto filled = FillWithCerts(taskContents);

            // FillWithCerts supplies the complete key list, and a task with nothing to add fails
            // validation here.
            if (!filled.AddKeyIds.Any())
            {
                throw new ScheduleTaskValidateException("no keys to add.");
            }

            // With AnyRegion set, the region list stays empty. Otherwise the task's own region ids
            // are read, and the provider is disposed as soon as the using block ends.
            IEnumerable<Guid> regionIds = Array.Empty<Guid>();
            if (!ScheduledTask.AnyRegion)
            {
                using (TaskControlProvider taskProvider = new TaskControlProvider())
                {
                    regionIds = taskProvider.GetTaskRegionIds(ScheduledTask.TaskId);
                }
            }

            Regions = new RegionUtils.Regions(ScheduledTask.AnyRegion, regionIds);
            var query = RegionUtils.MergeRegionFilter((Query)null, Regions.RegionIds);
            // Fills the cache from the filled contents. Later calls pass TaskContents but get this
            // same result back, because the cache is not rebuilt.
            GetDevicesAssociatedWithKeys(filled, query);
        }

        /// <inheritdoc />
        public override System.Collections.Generic.ICollection<global::Selnevel.BRIDEMEX.MC.Node.Model.DeviceBase> GetTargetDevices()
        {
            var query = RegionUtils.MergeRegionFilter((Query)null, Regions.RegionIds);
            HashSet<Guid> deviceIds = GetDevicesAssociatedWithKeys(TaskContents, query);

            // When linked devices are not used, only associated devices that are also among the
            // base class's target devices are kept.
            if (!TaskContents.UseLinkedDevices)
            {
                deviceIds.IntersectWith(new HashSet<Guid>(base.GetTargetDevices().Select(d => d.DeviceId)));
            }

            using (NodeProvider provider = new NodeProvider())
            {
                // Device records are loaded for the chosen ids and passed through
                // FilterTargetDevices before the provider is disposed.
                return FilterTargetDevices(provider.GetDevices(deviceIds, true));
            }
        }

        private HashSet<Guid> GetDevicesAssociatedWithKeys(DistributeCertificatesTaskDto taskContents, Query query)
        {
            // The lock makes the first build happen once, and every caller gets the same set.
            lock(locker)
            {
                if(AssociatedDevices == null)
                {
                    HashSet<Guid> deviceIds;

                    using (PrinterDcmProvider dcmProvider = new PrinterDcmProvider())
                    {
                        // For each add key, its devices linked within Regions are narrowed by
                        // DcmAbility.DevicesHasCertAbility, added to the union, and copied into
                        // the per-key map. A repeated key id overwrites its earlier map entry.
                        deviceIds = taskContents.AddKeyIds.Aggregate(new HashSet<Guid>(), (HashSet<Guid> set, string keyId) =>
                        {
                            var ids = DcmAbility.DevicesHasCertAbility(dcmProvider.GetKeyLinks(keyId).GetLinkedDevices(Regions));
                            set.UnionWith(ids);
                            m_mapKeyIdToDeviceIds[keyId] = new HashSet<Guid>(ids);
                            return set;
                        });
                        // Devices that already hold a delete key within the region query join the
                        // target set but get no map entry. With no linked add key they end up with
                        // an empty AddKeyIds list.
                        deviceIds.UnionWith(
                            taskContents.DelKeyIds.Aggregate(new HashSet<Guid>(), (HashSet<Guid> set, string keyid) => {
                                set.UnionWith(dcmProvider.GetDevicesHaveCert(keyid, query).Select(d => d.DeviceId));
                                return set;
                            })
                        );
                    }

                    AssociatedDevices = deviceIds;
                }
                return AssociatedDevices;
            }
        }

        /// <inheritdoc />
        protected override SubtaskInstance CreateSubtaskInstance(DistributeCertificatesTaskDto taskContents, TaskInstance taskInstance, DeviceBase device)
        {
            var query = RegionUtils.MergeRegionFilter((Query)null, Regions.RegionIds);
            // Makes sure the cache and the per-key map exist before MakeSubtaskContent reads the
            // map.
            GetDevicesAssociatedWithKeys(taskContents, query);

            SubtaskInstance subtaskInstance = new SubtaskInstance
            {
                AgentId = device.AgentId,
                InstanceId = taskInstance.InstanceId,
                DeviceId = device.DeviceId
            };
            DistributeCertificatesSubtaskRequestDto requestDto = MakeSubtaskContent(taskContents, device.DeviceId);
            subtaskInstance.Contents = JsonConvert.SerializeObject(requestDto);
            // An unknown platform is checked first. Such a subtask is created already
            // COMPLETED_FAILED with the platform error and an end time of now, so it is never
            // dispatched with keys.
            if(requestDto.DevicePlatform == global::Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DevicePlatform.UNKNOWN)
            {
                SubtaskResultDTO subtaskResult = new SubtaskResultDTO();
                subtaskResult.AddCommonError(global::Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA.SubtaskErrorStatus.NormalError, SubtaskErrorStr.PlatformNotSupportErrorStr);
                subtaskInstance.Result = JsonConvert.SerializeObject(subtaskResult);
                subtaskInstance.Status = SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED;
                subtaskInstance.EndedDate = DateTime.UtcNow;
            }
            else if(!requestDto.AddKeyIds.Any())
            {
                SubtaskResultDTO subtaskResult = new SubtaskResultDTO();
                subtaskResult.AddCommonError(global::Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA.SubtaskErrorStatus.NormalError, NoKeysToAddError);
                subtaskInstance.Result = JsonConvert.SerializeObject(subtaskResult);
                subtaskInstance.Status = SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED;
                subtaskInstance.EndedDate = DateTime.UtcNow;
            }
            return subtaskInstance;
        }

        /// <summary>
        /// 日時実行から呼ばれる点は変わらないが、region指定がここから渡ってくるようになった
        /// </summary>
        public override Guid MakeBatchTaskInstance(ScheduledTask i_task, Guid i_batchTaskId, Guid i_batchTaskInstanceId, string regions = "*")
        {
            // Regions is rebuilt from the regions string, "*" by default, before the base class
            // creates the batch instance.
            Regions = RegionUtils.GetRegions(regions);
            return base.MakeBatchTaskInstance(i_task, i_batchTaskId, i_batchTaskInstanceId, regions);
        }

        /// <summary>
        /// Lock object for building the device cache, created together with the runner.
        /// </summary>
        object locker = new object();

        public override void GoFinished()
        {
            base.GoFinished();

            // Entries are cleared and the map dropped after the base finish work. The null check
            // makes a second call do nothing.
            if(m_mapKeyIdToDeviceIds != null)
            {
                foreach (var key in m_mapKeyIdToDeviceIds.Keys.ToList())
                {
                    m_mapKeyIdToDeviceIds[key] = null;
                    m_mapKeyIdToDeviceIds.Remove(key);
                }
                m_mapKeyIdToDeviceIds = null;
            }
        }
    }

}
