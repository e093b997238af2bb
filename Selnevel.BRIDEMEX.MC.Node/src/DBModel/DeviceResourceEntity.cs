/*
 * Generic resource record for a device: a type string, ten integer slots, ten 255-character
 * strings and five 4000-character texts. ResourceId is the key and DeviceId is a plain foreign
 * key, so a device can own many resources. DeviceId starts as a fresh random Guid and must be set
 * to an existing device before saving.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Node.DBModel
{
	[System.ComponentModel.DataAnnotations.Schema.Table("SYS_DeviceResources")]
	public class DeviceResourceEntity
	{
		[Key]
		public Guid ResourceId { get; set; }
		public Guid DeviceId { get; set; } = Guid.NewGuid();
		[StringLength(255)]
		public string ResType { get; set; }
		public int Num0 { get; set; }
		public int Num1 { get; set; }
		public int Num2 { get; set; }
		public int Num3 { get; set; }
		public int Num4 { get; set; }
		public int Num5 { get; set; }
		public int Num6 { get; set; }
		public int Num7 { get; set; }
		public int Num8 { get; set; }
		public int Num9 { get; set; }
		[StringLength(255)]
		public string Str0 { get; set; }
		[StringLength(255)]
		public string Str1 { get; set; }
		[StringLength(255)]
		public string Str2 { get; set; }
		[StringLength(255)]
		public string Str3 { get; set; }
		[StringLength(255)]
		public string Str4 { get; set; }
		[StringLength(255)]
		public string Str5 { get; set; }
		[StringLength(255)]
		public string Str6 { get; set; }
		[StringLength(255)]
		public string Str7 { get; set; }
		[StringLength(255)]
		public string Str8 { get; set; }
		[StringLength(255)]
		public string Str9 { get; set; }
		[StringLength(4000)]
		public string Text0 { get; set; }
		[StringLength(4000)]
		public string Text1 { get; set; }
		[StringLength(4000)]
		public string Text2 { get; set; }
		[StringLength(4000)]
		public string Text3 { get; set; }
		[StringLength(4000)]
		public string Text4 { get; set; }

		[ForeignKey("DeviceId")]
		public virtual DeviceBaseEntity Device { get; set; }
	}
}
