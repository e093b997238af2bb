/*
 * Stores a named per-mille integer per device, keyed by device, type, index and timestamp. The
 * same type and index can hold one value per point in time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Node.DBModel
{
	[Table("SYS_DeviceDailyYields")]
	internal class DeviceDailyYieldEntity
	{
		[Key, Column(Order = 0)]
		public Guid DeviceId { get; set; }
		[Key, Column(Order = 1), StringLength(100)]
		public string Type { get; set; }
		[Key, Column(Order = 2), StringLength(20)]
		public string Index { get; set; }
		[Key, Column(Order = 3)]
		public DateTime At { get; set; }
		[StringLength(100)]
		public string Name { get; set; }
		public int PerMille { get; set; }

		[ForeignKey("DeviceId")]
		public virtual DeviceBaseEntity Device { get; set; }
	}
}
