/*
 * A status interval per device, keyed by DeviceId and Start, holding status, severity and training
 * as integers and an IsLast flag. End is nullable, so a row can be stored without an end time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Node.DBModel
{
	[Table("SYS_DeviceStatusLines")]
	public class DeviceStatusLineEntity
	{
		[Key]
		[Column(Order = 0)]
		public Guid DeviceId { get; set; }
		[Key]
		[Column(Order = 1)]
		public DateTime Start { get; set; }
		public DateTime? End { get; set; }
		[Required]
		public int Status { get; set; }
		[Required]
		public int Severity { get; set; }
		[Required]
		public int Training { get; set; }
		[Required]
		public bool IsLast { get; set; }

		[ForeignKey("DeviceId")]
		public virtual DeviceBaseEntity Device { get; set; }
	}
}
