/*
 * Picks the devices whose DcmAbility resources still need acquiring and starts acquire runs in two
 * ways. GetTargetDevices merges two provider queries that share one device filter. OnEndDiscovery
 * starts an existing one-shot scheduled task for this owner class. OnEndDirectDiscovery registers
 * a direct subtask instance for a single device and then notifies that device's agent. The static
 * filter lists are built once and shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Manager;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Discovery;
using Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.AbilityAcquire
{
    public class DcmAbilityAcquireTaskRunner : ScheduleTaskRunner, IEndPrinterDiscovery
    {
        /// <summary>
        /// One key serves as the owner class in the task lookup, the subtask owner and the first
        /// notification argument, so changing it changes all three.
        /// </summary>
        private const string OWNERCLASS = "DcmAbilityAcquire";

        /// <summary>
        /// 设备过滤条件。厂商条件为Canon，并且设备状态值为0。
        /// </summary>
        private static readonly List<Filter> deviceFilters = new List<Filter>
        {
            new Filter
            {
                // Filter values are strings, so the device state is compared against the text "0"
                // rather than a number.
                Name = Reflection.GenerateSelector<DeviceBaseEntity>(d => d.Manufacturer),
                Operation = Filter.Op.Contains,
                Values = new string[] { "Selnevel" }
            },
            new Filter
            {
                Name = Reflection.GenerateSelector<DeviceBaseEntity>(d => d.State),
                Operation = Filter.Op.Equal,
                Values = new string[] { "0" }
            }
        };

        /// <summary>
        /// 资源过滤条件。设备能力支持标识为0。
        /// </summary>
        private static readonly List<Filter> resourceFiltersWithoutAbility = new List<Filter>
        {
            new Filter
            {
                Name = Reflection.GenerateSelector<DcmAbility>(d => d.IsSupport),
                Operation = Filter.Op.Equal,
                Values = new string[] { "0" }
            }
        };

        /// <summary>
        /// 资源过滤条件。设备能力支持标识为1，并且规格ID为空。
        /// </summary>
        private static readonly List<Filter> resourceFiltersWithoutSpecId = new List<Filter>
        {
            new Filter
            {
                // This second resource filter set catches abilities marked supported whose
                // specification ID is still stored as an empty string.
                Name = Reflection.GenerateSelector<DcmAbility>(d => d.IsSupport),
                Operation = Filter.Op.Equal,
                Values = new string[] { "1" }
            },
            new Filter
            {
                Name = Reflection.GenerateSelector<DcmAbility>(d => d.SpecificationId),
                Operation = Filter.Op.Equal,
                Values = new string[] { string.Empty }
            }
        };

        protected override string GetOwnerKlass()
        {
            return OWNERCLASS;
        }

        /// <summary>
        /// 获取任务目标设备
        /// </summary>
        /// <returns>目标设备集合</returns>
        public override ICollection<DeviceBase> GetTargetDevices()
        {
            using (var nodePvd = new NodeProvider())
            {
                var devices =
                    nodePvd.GetDevicesByResource<DcmAbility>(deviceFilters, resourceFiltersWithoutAbility).Select(d => d.DeviceBase)
                        .ToList();
                // A device can match both queries, so the IDs from the first query are collected
                // to drop it from the second. For example, if device A appears in both results, it
                // is returned once.
                var deviceIds = new HashSet<Guid>(devices.Select(d => d.DeviceId));
                var secondDevices =
                    nodePvd.GetDevicesByResource<DcmAbility>(deviceFilters, resourceFiltersWithoutSpecId)
                        .Where(d => !deviceIds.Contains(d.DeviceBase.DeviceId))
                        .Select(d => d.DeviceBase)
                        .ToList();
                // The order is kept: devices with no ability support come first, then supported
                // devices that lack a spec ID.
                devices.AddRange(secondDevices);
                return devices;
            }
        }

        /// <summary>
        /// 若无Agent，是否需要创建子任务实例。
        /// </summary>
        /// <returns>false</returns>
        protected override bool NeedSubInstanceWhenNoAgent()
        {
            return false;
        }

        /// <summary>
        /// 设备发现任务结束后的处理逻辑。
        /// </summary>
        public void OnEndDiscovery()
        {
            ScheduledTask task;
            // The provider is disposed before GoAsync, so only the task object it returned is used
            // afterwards.
            using (var tcPvd = new TaskControlProvider())
            {
                // The task must have a schedule with no recurrence and "now" in its name; the
                // Contains check is case-sensitive. If no task matches, nothing runs.
                task = tcPvd.GetTasks(OWNERCLASS)
                    .FirstOrDefault(t => t.Schedule != null && t.Schedule.Recurrence == null && t.Name.Contains("now"));
            }

            if (task != null)
            {
                Logger.Info("run dcm ability aquire task after printer discovery task.");
                GoAsync(task);
            }
        }

        /// <summary>
        /// 设备直通发现任务结束后的处理逻辑。
        /// </summary>
        /// <param name="deviceId">目标设备ID</param>
        public void OnEndDirectDiscovery(Guid deviceId)
        {
            DeviceBase device;
            Agent agent;
            using (var nodePvd = new NodeProvider())
            {
                device = nodePvd.GetDevice(deviceId);
                // The agent is looked up only when the device exists, so a missing device leaves
                // both values null.
                agent = device != null ? nodePvd.GetAgent(device.AgentId) : null;
            }

            // If either the device or its agent is missing, the method returns without creating or
            // sending anything.
            if (device != null && agent != null)
            {
                DirectSubtaskInstance child = null;
                using (var tcPvd = new TaskControlProvider())
                {
                    // A fresh InstanceId is generated and stored with status NEW, and the returned
                    // child's ID is the one sent to the agent.
                    child = tcPvd.AddDirectSubtaskInstance(new DirectSubtaskInstance
                    {
                        AgentId = device.AgentId,
                        DeviceId = device.DeviceId,
                        InstanceId = Guid.NewGuid(),
                        OwnerClass = OWNERCLASS,
                        Status = SubtaskInstanceDTO.TaskStatus.NEW,
                        Contents = null
                    });
                }

                // Each argument is serialized with JsonConvert, so the agent receives quoted JSON
                // strings, for example "\"DcmAbilityAcquire\"", not raw text.
                var notification = new AgentNotification
                {
                    AgentId = device.AgentId,
                    ObserverClass = "Task",
                    Operation = "StartDirect",
                    Arguments =
                        new string[]
                        {
                            JsonConvert.SerializeObject(OWNERCLASS),
                            JsonConvert.SerializeObject(child.InstanceId.ToString())
                        }
                };
                Scheduler.Scheduler.SendAgentNotification(agent, notification);
            }
        }
    }
}
