using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Task
{
    /// <summary>
    /// A scheduled task with the regions it belongs to (no region id: any region).
    /// </summary>
    public class ScheduledTaskAndRegionIdsDto
    {
        public ScheduledTaskAndRegionIdsDto() { }

        public ScheduledTaskAndRegionIdsDto(ScheduledTask i_task, ICollection<Guid> i_regionIds)
        {
            ScheduledTask = i_task;
            RegionIds = i_regionIds;
        }

        [JsonProperty(PropertyName = "scheduledTask")]
        public ScheduledTask ScheduledTask { get; set; }

        [JsonProperty(PropertyName = "regionIds")]
        public ICollection<Guid> RegionIds { get; set; }
    }

    /// <summary>
    /// The body of a scheduled task's creation or update: the task, its targets and its regions
    /// (Guid.Empty among them: any region).
    /// </summary>
    public class ScheduledTaskWithTargetsAndRegionsDto
    {
        [JsonProperty(PropertyName = "scheduledTaskAndTargets")]
        public ScheduledTaskAndTargets ScheduledTaskAndTargets { get; set; }

        [JsonProperty(PropertyName = "regionIds")]
        public ICollection<Guid> RegionIds { get; set; }
    }

    /// <summary>
    /// A scheduled task and its targets by kind (devices, device groups, ...).
    /// </summary>
    public class ScheduledTaskAndTargets
    {
        [JsonProperty(PropertyName = "scheduledTask")]
        public ScheduledTask ScheduledTask { get; set; }

        [JsonProperty(PropertyName = "targets")]
        public IDictionary<TaskTargetNode.TargetType, ICollection<Guid>> Targets { get; set; }
    }

    /// <summary>
    /// Device groups and devices a task targets.
    /// </summary>
    public class TargetsGroupsAndDevices
    {
        public TargetsGroupsAndDevices() { }

        public TargetsGroupsAndDevices(ICollection<Guid> i_groupIds, ICollection<Guid> i_deviceIds)
        {
            TargetGroupIds = i_groupIds ?? new List<Guid>();
            TargetDeviceIds = i_deviceIds ?? new List<Guid>();
        }

        [JsonProperty(PropertyName = "targetGroupIds")]
        public ICollection<Guid> TargetGroupIds { get; set; } = new List<Guid>();

        [JsonProperty(PropertyName = "targetDeviceIds")]
        public ICollection<Guid> TargetDeviceIds { get; set; } = new List<Guid>();
    }

    /// <summary>
    /// Targets checked against the selected regions.
    /// </summary>
    public class ScheduledTaskRegionsAndTargets
    {
        [JsonProperty(PropertyName = "regionIds")]
        public ICollection<Guid> RegionIds { get; set; } = new List<Guid>();

        [JsonProperty(PropertyName = "targetGroupIds")]
        public ICollection<Guid> TargetGroupIds { get; set; } = new List<Guid>();

        [JsonProperty(PropertyName = "targetDeviceIds")]
        public ICollection<Guid> TargetDeviceIds { get; set; } = new List<Guid>();
    }

    /// <summary>
    /// Targets chosen under the previous regions, narrowed to the current ones.
    /// </summary>
    public class SelectedRegionsAndTargets
    {
        [JsonProperty(PropertyName = "preRegionIds")]
        public ICollection<Guid> PreRegionIds { get; set; }

        [JsonProperty(PropertyName = "curRegionIds")]
        public ICollection<Guid> CurRegionIds { get; set; }

        [JsonProperty(PropertyName = "targets")]
        public TargetsGroupsAndDevices Targets { get; set; }
    }
}
