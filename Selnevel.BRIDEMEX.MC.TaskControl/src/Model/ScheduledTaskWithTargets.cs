/*
 * Pairs a scheduled task with its target ids grouped by target type. Targets starts as an empty
 * dictionary, so callers can add groups without a null check.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.TaskControl.Model
{
	public class ScheduledTaskWithTargets
	{
		[JsonProperty("scheduledTask")]
		public ScheduledTask ScheduledTask { get; set; }

		[JsonProperty("targets")]
		public IDictionary<TaskTargetNode.TargetType, ICollection<Guid>> Targets { get; set; }
			= new Dictionary<TaskTargetNode.TargetType, ICollection<Guid>>();
	}
}
