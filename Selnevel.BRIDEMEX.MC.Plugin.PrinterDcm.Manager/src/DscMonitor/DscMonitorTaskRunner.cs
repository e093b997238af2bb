/*
 * Turns a scheduled DSC monitor task into one subtask per target device. ValidateTaskContents and
 * MakeBatchTaskInstance both parse the task's JSON contents into m_contents and fill
 * m_map_dsc2devices. That map links each DSC, loaded by its id, to the set of region devices it
 * matches by platform family or by compatible spec. GetTargetDevices unions those sets, and
 * GetSubtaskContent builds one request for each DSC covering a given device. CreateSubtaskInstance
 * either uses that content or creates an already-failed subtask when no DSC covers the device. The
 * map and m_contents must be filled before these methods run; GoFinished clears both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DscMonitor;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Newtonsoft.Json;
using PlatformIndentActions = Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData.DcmXmlDataAnalyzerBase;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DscMonitor
{
    /// <summary>
    /// DSC监视任务：
    ///    根据任务指定的DSC及其在任务区域内关联的设备，
    ///    为每个设备生成子任务实例
    /// </summary>
    public class DscMonitorTaskRunner : ScheduleTaskRunner
    {
        private DscMonitorTaskDto m_contents;

        protected override string GetOwnerKlass()
        {
            return "DscMonitor";
        }

        /// <summary>
        /// 恢复Task的时候，把UseLinkedDevices字段切换为false
        /// </summary>
        public override string CopyContentsForRecover(string contents)
        {
            var dto = JsonConvert.DeserializeObject<DscMonitorTaskDto>(contents);

            // Recovery keeps every other field but turns off UseLinkedDevices. A recovered run
            // therefore takes the intersection branch in GetTargetDevices and covers only devices
            // that are both linked to a DSC and among the base task targets.
            dto.UseLinkedDevices = false;

            return JsonConvert.SerializeObject(dto);
        }

        /// <summary>
        /// 根据包含该设备的DSC，生成子任务的请求内容
        /// </summary>
        public override string GetSubtaskContent(Guid deviceId)
        {
            // Builds one request per DSC whose device set contains the device. Example: if DSC A
            // maps to {d1, d2} and DSC B to {d2}, then d2 gets requests for A and B, d1 gets only
            // A, and a device in no set gets an empty list.
            var requests = m_map_dsc2devices.Aggregate(new List<DscMonitorRequest>(), (list, map) =>
            {
                if (map.Value.Contains(deviceId))
                {
                    var request = new DscMonitorRequest
                    {
                        DcmId = map.Key.DcmId,
                        DeviceSpecId = map.Key.DeviceSpecId,
                        FilePath = map.Key.StorageFile.LogicalPath,
                        Filename = map.Key.Name,
                        CommandCategory = map.Key.CommandCategory,
                    };
                    request.SetPass(map.Key.Password);
                    list.Add(request);
                }
                return list;
            });

            var reqDto = new DscMonitorSubtaskRequestDto
            {
                Requests = requests,
                DevicePlatform = DevicePlatform.UNKNOWN, // default unknown
            };

            using (var node = new NodeProvider())
            {
                // The platform comes from the device's first DcmAbility resource. If there is
                // none, or Enum.TryParse (case-sensitive, accepting names or numeric strings) does
                // not parse its DevicePlatform string, the UNKNOWN value set above is kept.
                var platform = node.GetResources<DcmAbility>(deviceId).FirstOrDefault();
                DevicePlatform dp;
                if (platform != null
                    && Enum.TryParse(platform.DevicePlatform, out dp))
                {
                    reqDto.DevicePlatform = dp;
                }
            }

            return JsonConvert.SerializeObject(reqDto);
        }

        #region 验证 Target

        /// <summary>
        /// 保存过滤过的设备ids
        /// </summary>
        private readonly IDictionary<DscData, HashSet<Guid>> m_map_dsc2devices
            = new Dictionary<DscData, HashSet<Guid>>();

        /// <summary>
        /// 解析任务的内容，并建立DSC与设备的映射
        /// </summary>
        public override void ValidateTaskContents()
        {
            m_contents = JsonConvert.DeserializeObject<DscMonitorTaskDto>(ScheduledTask.Contents);

            var regionIds = Enumerable.Empty<Guid>();
            // When AnyRegion is set, region ids are never fetched and stay empty; the Regions
            // object carries the any-region flag instead.
            if (!ScheduledTask.AnyRegion)
            {
                using (var tcp = new TaskControlProvider())
                {
                    regionIds = tcp.GetTaskRegionIds(ScheduledTask.TaskId);
                }
            }
            var regions = new RegionUtils.Regions(ScheduledTask.AnyRegion, regionIds);

            // MakeDsc2DevicesMap only adds entries and never clears the map, so each caller
            // appends to what is already there. GoFinished is what empties it.
            MakeDsc2DevicesMap(regions);
        }

        #endregion

        #region 产生 Subtasks 相关

        /// <summary>
        /// 取 Task Target 对应的设备
        /// </summary>
        public override ICollection<DeviceBase> GetTargetDevices()
        {
            // Unions the device sets of all DSCs. When UseLinkedDevices is false, the union is cut
            // down to the base task targets. Example: linked devices {d1, d2, d3} and base targets
            // {d2, d4} give {d2}.
            var result = m_map_dsc2devices.Aggregate(new HashSet<Guid>(), (s, kv) =>
            {
                s.UnionWith(kv.Value);
                return s;
            });

            if (!m_contents.UseLinkedDevices)
            {
                result.IntersectWith(new HashSet<Guid>(base.GetTargetDevices().Select(d => d.DeviceId)));
            }

            using (var np = new NodeProvider())
            {
                return np.GetDevices(result, true).ToList();
            }
        }

        #endregion

        #region 运行 Instance

        /// <summary>
        /// 函数的返回值 为一个 instanceId
        /// </summary>
        /// <param name="i_task"></param>
        /// <param name="i_batchTaskId"></param>
        /// <param name="i_batchTaskInstanceId"></param>
        /// <param name="regions"></param>
        public override Guid MakeBatchTaskInstance(ScheduledTask i_task, Guid i_batchTaskId, Guid i_batchTaskInstanceId,
            string regions = "*")
        {
            // The instance is stored first, so its InstanceId exists before any subtask that
            // refers to it is added.
            TaskInstance taskInstance = i_task.CreateTaskInstance(regions, i_batchTaskInstanceId);

            using (var taskService = new TaskControlProvider())
            {
                taskService.AddTaskInstance(taskInstance);
            }

            //B. 解析 Regions选项
            m_contents = JsonConvert.DeserializeObject<DscMonitorTaskDto>(i_task.Contents);

            // Here the map is built from the instance's own region string (regions defaults to
            // "*"), not from the task region ids that ValidateTaskContents fetches.
            var r = RegionUtils.GetRegions(taskInstance.Regions);
            MakeDsc2DevicesMap(r);

            //4. 产生 Subtask instance的地方
            foreach (var deviceIdSet in GetBatchTarget(i_batchTaskId, regions).DistinctByDeviceId().ToList().SliceIntoChunk(100))
            {
                // Devices come from the batch target, deduplicated by id and sent in chunks of
                // 100, so 250 devices become batches of 100, 100 and 50. The Select is lazy:
                // CreateSubtaskInstance and GetSubtaskContent run while BulkAddSubtaskInstances
                // enumerates inside the using block. Devices outside every DSC set still get a
                // subtask, created as failed.
                IEnumerable<SubtaskInstance> subtaskInstances = deviceIdSet.Select(dev => CreateSubtaskInstance(taskInstance, dev));

                 using (var taskService = new TaskControlProvider())
                 {
                     taskService.BulkAddSubtaskInstances(subtaskInstances);
                 }
            }

            //5. 判断所有子任务的状态，如果已经都结束了，提前触发一次任务结束
            using (var taskService = new TaskControlProvider())
            {
                // If every subtask was created already failed, for example because DcmIds was
                // empty, the instance can end here instead of waiting.
                taskService.TaskEndedIfAllSubtaskEnded(taskInstance.InstanceId);
            }

            return taskInstance.InstanceId;
        }

        private SubtaskInstance CreateSubtaskInstance(TaskInstance taskInstance, DeviceBase device)
        {
            var subtaskInstance = new SubtaskInstance
            {
                AgentId = device.AgentId,
                InstanceId = taskInstance.InstanceId,
                DeviceId = device.DeviceId
            };

            // All over an empty map returns true, so when there are no DSCs, every device takes
            // this failure branch.
            if (m_map_dsc2devices.All(map => !map.Value.Contains(device.DeviceId)))
            {
                //当前设备的机型，不在Task机型范围内，生成失败的SubTask
                subtaskInstance.Contents = JsonConvert.SerializeObject(
                    new DscMonitorSubtaskRequestDto
                    {
                        Requests = Enumerable.Empty<DscMonitorRequest>(),
                        DevicePlatform = DevicePlatform.UNKNOWN
                    });

                // The subtask is created already finished. It has an empty request list in
                // Contents, a common NoAssociation error in Result, COMPLETED_FAILED status and a
                // UTC end time.
                SubtaskResultDTO result = new SubtaskResultDTO();
                SubTaskErrorResultExtension.AddCommonError(result,
                    SubtaskErrorStatus.Unexpected,
                    SubtaskErrorStr.NoAssociationErrorStr);
                subtaskInstance.Result = JsonConvert.SerializeObject(result);
                subtaskInstance.Status = SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED;
                subtaskInstance.EndedDate = DateTime.UtcNow;

            }
            else
            {
                subtaskInstance.Contents = GetSubtaskContent(device.DeviceId);
            }
                       
            return subtaskInstance;
        }

        #endregion

        /// <summary>
        /// 读取任务指定的DSC，并求出每个DSC在区域内关联的设备
        /// </summary>
        /// <param name="regions">区域对象</param>
        private void MakeDsc2DevicesMap(RegionUtils.Regions regions)
        {
            //读取数据库，获取所有指定了的DSC数据，存储到Map对象里面，每个DSC都存储了LinkedDevice的列表
            foreach (var dcmId in m_contents.DcmIds)
            {
                #region Load DSC data & Found the printers for the DSC

                DscData dscData;
                using (var stub = new PrinterDcmProvider())
                {
                    dscData = stub.GetDscData(dcmId);
                }

                // Dictionary.Add throws ArgumentException if an equal DscData key is already
                // present in the map.
                m_map_dsc2devices.Add(dscData, GetDevicesForDscData(dscData, regions));

                #endregion
            }

        }

        /// <summary>
        /// 【工具函数】：获取 某个DSC在区域内关联的设备
        /// </summary>
        /// <param name="dsc">DSC数据</param>
        /// <param name="regions">区域对象</param>
        /// <returns>set of device Ids</returns>
        private static HashSet<Guid> GetDevicesForDscData(DscData dsc, RegionUtils.Regions regions)
        {
            IEnumerable<Guid> deviceIdsOfRegions;
            using (var stub = new PrinterDcmProvider())
            {
                deviceIdsOfRegions = stub.GetDscLinks(dsc.DcmId).GetLinkedDevices(regions);
            }

            // LinkLevel 1 matches devices by the platform family derived from the DSC's platform.
            // Any other value, 0 included, matches by device spec ids compatible with the DSC's
            // spec. Both branches only filter the DSC's linked devices, which are already limited
            // to the regions.
            switch (dsc.LinkLevel)
            {
                case 1:// View.Printer.Family
                    {
                        var platforms = PlatformIndentActions.PlatformToDevicePlatforms(dsc.Platform);

                        // 让DSC的机型匹配当前Task所指定的区域
                        return new HashSet<Guid>(
                            Model.DcmAbility.DevicesHasPlatforms(deviceIdsOfRegions, platforms));
                    }
                default:// View.Printer.Model
                    {
                        var devSpens = Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb.SsdbProvider.GetCompatibleDeviceIds(dsc.DeviceSpecId);
                        return new HashSet<Guid>(
                            Model.DcmAbility.DevicesHasSpenIds(deviceIdsOfRegions, devSpens));
                    }
            }

        }

        public override void GoFinished()
        {
            base.GoFinished();

            // After this, GetSubtaskContent and GetTargetDevices need a fresh ValidateTaskContents
            // or MakeBatchTaskInstance before the runner is reused.
            m_contents = null;
            if (m_map_dsc2devices != null)
            {
                // ToList copies the keys first, because removing entries while enumerating Keys
                // directly would throw InvalidOperationException.
                foreach (var map in m_map_dsc2devices.Keys.ToList())
                {
                    m_map_dsc2devices[map] = null;
                    m_map_dsc2devices.Remove(map);
                }
            }
        }
    }
}
