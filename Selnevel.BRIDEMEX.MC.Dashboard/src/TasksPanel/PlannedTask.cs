/*
 * JSON shape of a planned task: its name, owner class, status text and start time, serialized
 * under camelCase keys.
 */
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.Dashboard.TasksPanel
{
	/// <summary>
	/// The custom task entity.
	/// </summary>
	public class PlannedTask
	{
		[JsonProperty(PropertyName = "name")]
		public string Name { get; set; }

		[JsonProperty(PropertyName = "ownerClass")]
		public string OwnerClass { get; set; }

		[JsonProperty(PropertyName = "status")]
		public string Status { get; set; }

		[JsonProperty(PropertyName = "start")]
		public DateTime Start { get; set; }
	}
}
