/*
 * One credential row, keyed by device, protocol (at most 50 characters) and privilege in that
 * order, which the Find call in DbAccessor follows.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Selnevel.BRIDEMEX.MC.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.MCAgent.DeviceCredential.DbModel
{
    [Table("SYS_DeviceCredentials")]
    public class CredentialEntity
    {
        [Key, Column(Order = 0)]
        public Guid DeviceId { get; set; }
        [Key, Column(Order = 1), StringLength(50)]
        public string Protocol { get; set; }
        [Key, Column(Order = 2)]
        public DeviceAuthInfoDto.AccessPrivilege Privilege { get; set; }
        /// <summary>
        /// Holds the AES output of Crypt.EncStr.
        /// </summary>
        public byte[] Credential { get; set; }
    }
}
