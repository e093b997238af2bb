/*
 * A named device group that is either Static or Dynamic, with an optional comment and a filter
 * stored as JSON text. Devices is the other side of the many-to-many link whose device side is
 * DeviceBaseEntity.Groups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Selnevel.BRIDEMEX.MC.Node.DBModel
{
	[System.ComponentModel.DataAnnotations.Schema.Table("SYS_DeviceGroups")]
	public class DeviceGroupEntity
	{
		/// <summary>
		/// Static is 0 and Dynamic is 1, the numbers stored for Type.
		/// </summary>
		public enum GroupType { Static, Dynamic }

		[Key]
		public Guid GroupId { get; set; }
		[MinLength(1), StringLength(100)]
		public string Name { get; set; }
		[Required]
		public GroupType Type { get; set; }
		[StringLength(300)]
		public string Comment { get; set; }
		[StringLength(4000)]
		public string FilterJson { get; set; }
		[Required]
		public bool AnyRegion { get; set; }
		public DateTime LastModified { get; set; }
		public virtual ICollection<DeviceBaseEntity> Devices { get; set; }
	}
}
