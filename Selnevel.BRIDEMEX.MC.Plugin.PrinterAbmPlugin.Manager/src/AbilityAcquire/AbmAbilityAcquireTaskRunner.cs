/*
 * Chooses devices for an ability check and starts that check when printer discovery ends.
 * GetTargetDevices applies the static filters, so only devices whose stored ability is not marked
 * supported are scheduled; once a stored AbmAbility has IsSupport true, its Num0 is 1 and the
 * filter drops that device. After full discovery, OnEndDiscovery runs an existing one-off task of
 * this owner class. After discovery of one device, OnEndDirectDiscovery registers a direct subtask
 * and then notifies that device's agent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.AbilityAcquire.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Discovery;
using Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.AbilityAcquire
{
    /// <summary>
    /// Finds which Selnevel devices support address book backup, after full discovery or for one
    /// device directly.
    /// </summary>
    public class AbmAbilityAcquireTaskRunner : ScheduleTaskRunner, IEndPrinterDiscovery
    {
        private const string OWNERCLASS = "AbmAbilityAcquire";
        /// <summary>
        /// Set once by the static constructor and shared by every instance.
        /// </summary>
        private readonly static List<Filter> DeviceFilters;
        /// <summary>
        /// Matches IsSupport stored as 0, since the property is kept in Num0 as 1 or 0.
        /// </summary>
        private readonly static List<Filter> ResourceFilters;

        protected override string GetOwnerKlass()
        {
            return OWNERCLASS;
        }

        public override ICollection<DeviceBase> GetTargetDevices()
        {
            // ToList runs the query before the provider is disposed at the end of the using block.
            using (var np = new NodeProvider())
            {
                // Targets only Selnevel devices in state 0 whose ability is not yet marked
                // supported, so supported devices are not checked again.
                return np.GetDevicesByResource<AbmAbility>(DeviceFilters, ResourceFilters)
                    .Select(d => d.DeviceBase).ToList();
            }
        }

        protected override bool NeedSubInstanceWhenNoAgent()
        {
            return false;
        }

        public void OnEndDiscovery() 
        {
            ScheduledTask task;
            using (var tcProvider = new TaskControlProvider())
            {
                // Takes the first task of this owner class that has a schedule with no recurrence
                // and a name containing "now" (case-sensitive); if there is none, nothing runs.
                task = tcProvider.GetTasks(OWNERCLASS).FirstOrDefault(t => t.Schedule != null && t.Schedule.Recurrence == null && t.Name.Contains("now"));
            }
            if (task != null)
            {
                Logger.Info("run abm ability aquire task after printer discovery task.");
                GoAsync(task);
            }
        }

        public void OnEndDirectDiscovery(Guid deviceId)
        {
            DeviceBase device;
            Agent agent;
            // The agent is looked up only for a found device; if either is missing, the method
            // does nothing.
            using (var np = new NodeProvider())
            {
                device = np.GetDevice(deviceId);
                agent = device != null ? np.GetAgent(device.AgentId) : null;
            }
            if (device != null && agent != null)
            {

                DirectSubtaskInstance subtaskInstance = null;
                using (var tcProvider = new TaskControlProvider())
                {
                    // Stored with status NEW before notifying, because the notification carries
                    // this subtask's generated InstanceId.
                    subtaskInstance = tcProvider.AddDirectSubtaskInstance(new DirectSubtaskInstance
                    {
                        AgentId = device.AgentId,
                        DeviceId = device.DeviceId,
                        InstanceId = Guid.NewGuid(),
                        OwnerClass = OWNERCLASS,
                        Status = DTO.MA.SubtaskInstanceDTO.TaskStatus.NEW,
                        Contents = null,
                    });
                }

                // Each argument is JSON-serialized separately, so the owner class and the instance
                // id reach the agent as quoted JSON strings.
                AgentNotification notification = new AgentNotification
                {
                    AgentId = device.AgentId,
                    ObserverClass = "Task",
                    Operation = "StartDirect",
                    Arguments = new string[]{ JsonConvert.SerializeObject(OWNERCLASS), JsonConvert.SerializeObject(subtaskInstance.InstanceId.ToString())} 
                };
                global::Selnevel.BRIDEMEX.MC.Scheduler.Scheduler.SendAgentNotification(agent, notification);
            }
        }

        static AbmAbilityAcquireTaskRunner()
        {
            DeviceFilters = new List<Filter>
            {
                new Filter
                {
                    Name = Reflection.GenerateSelector<DeviceBaseEntity>(d => d.Manufacturer),
                    Operation = Filter.Op.like,
                    Values = new [] { "Selnevel" }
                },
                new Filter
                {
                    Name = Reflection.GenerateSelector<DeviceBaseEntity>(d => d.State),
                    Operation = Filter.Op.Equal,
                    Values = new[] { "0" }
                }
            };
            ResourceFilters = new List<Filter>
            {
                new Filter
                {
                    Name = Reflection.GenerateSelector<AbmAbility>(a => a.IsSupport),
                    Operation = Filter.Op.Equal,
                    Values = new[] {"0"}
                }
            };
        }
    }
}
