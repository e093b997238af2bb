/*
 * A reusable credential blob for a protocol and privilege, with its own generated id. New records
 * have AnyAgent true and an empty description. Agents links the record to agent rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Selnevel.BRIDEMEX.MC.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Node.DBModel
{
	[System.ComponentModel.DataAnnotations.Schema.Table("SYS_DeviceDefaultCredentials")]
	internal class DeviceDefaultCredentialsEntity
	{
		[Key]
		public Guid CredentialId { get; set; } = Guid.NewGuid();
		[StringLength(50)]
		public string Protocol { get; set; }
		public DeviceAuthInfoDto.AccessPrivilege Privilege { get; set; }
		public bool AnyAgent { get; set; } = true;
		public string Description { get; set; } = string.Empty;
		public byte[] Credentials { get; set; }
		public virtual ICollection<AgentEntity> Agents { get; set; }
	}
}
