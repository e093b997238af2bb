/*
 * Stores a credential as raw bytes per device, protocol and access privilege. The three-column key
 * lets a device hold several credentials, but only one per protocol and privilege pair.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Selnevel.BRIDEMEX.MC.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Node.DBModel
{
	[Table("SYS_DeviceCredentials")]
	internal class DeviceCredentialEntity
	{
		[Key, Column(Order = 0)]
		public Guid DeviceId { get; set; }
		[Key, Column(Order = 1), StringLength(50)]
		public string Protocol { get; set; }
		[Key, Column(Order = 2)]
		public DeviceAuthInfoDto.AccessPrivilege Privilege { get; set; }
		public byte[] Credential { get; set; }

		[ForeignKey("DeviceId")]
		public virtual DeviceBaseEntity Device { get; set; }
	}
}
