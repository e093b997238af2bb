/*
 * Maps a region row; a new instance gets a fresh RegionId and a local-time LastModified, which
 * stored values replace when a row is loaded.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Node.DBModel
{
	[Table("SYS_Regions")]
	public class RegionEntity
	{
		[Key]
		public Guid RegionId { get; set; } = Guid.NewGuid();

		[StringLength(200), Required]
		public string Name { get; set; }

		public string IPv4Addresses { get; set; }

		public string FQDNs { get; set; }

		[Required]
		public DateTime LastModified { get; set; } = DateTime.Now;
	}
}
