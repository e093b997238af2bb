using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Node.DBModel
{
	/// <summary>
	/// One row per consumable of a device, keyed by device, consumable type and index, so a device
	/// may report several of the same type.
	/// </summary>
	[Table("SYS_DeviceYields")]
	internal class DeviceYieldEntity
	{
		// Foreign key
		[ForeignKey("DeviceId")]
		public virtual DeviceBaseEntity Device { get; set; }

        // Primary key
		[Key, Column(Order = 0)]
		public Guid DeviceId { get; set; }

		[Key, Column(Order = 1), StringLength(100)]
		public string Type { get; set; }

		[Key, Column(Order = 2), StringLength(20)]
		public string Index { get; set; }

		[StringLength(100)]
		public string Name { get; set; }

		/// <summary>
		/// Report time.
		/// </summary>
		public DateTime At { get; set; }

		/// <summary>
		/// current level reported by printer (KB).
		/// </summary>
		public long Level { get; set; }

		/// <summary>
		/// current level per 1000 (‰).
		/// </summary>
		public int PerMille { get; set; }

		/// <summary>
		/// cumulative printed level.
		/// </summary>
		public long LevelTotal { get; set; }

		/// <summary>
		/// current counter (M2/CoverageArea) reported by printer (M⁠²).
		/// </summary>
		public long Count { get; set; }

		/// <summary>
		/// cumulative printed counter.
		/// </summary>
		public long CountTotal { get; set; }

		/// <summary>
		/// sample size for calculating M2 and StdDev.
		/// </summary>
		public long Samples { get; set; }

		/// <summary>
		/// sum of squared deviation.
		/// </summary>
		public double M2 { get; set; }

		/// <summary>
		/// maximum level (KB).
		/// </summary>
		public long Max { get; set; }

		/// <summary>
		/// the expected runout time.
		/// </summary>
		public DateTime Runout { get; set; }

		/// <summary>
		/// Defaults to true for new rows.
		/// </summary>
		public bool IsConsumed { get; set; } = true;

		/// <summary>
		/// The timestamp of when the last modification was made to this record.
		/// </summary>
		public DateTime LastModified { get; set; } = DateTime.UtcNow;
	}
}
