/*
 * Stores one extra JSON text per device, keyed by and linked to that device's id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Node.DBModel
{
	[Table("SYS_DeviceCounterExtras")]
	public class DeviceCounterExtraEntity
	{
		[Key]
		public Guid DeviceId { get; set; }
		public string ExtraJson { get; set; }

		[ForeignKey("DeviceId")]
		public virtual DeviceBaseEntity Device { get; set; }
	}
}
