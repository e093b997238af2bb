using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Account.DBModel
{
    /// <summary>
    /// Role (Admin, Manager, User, API)
    /// </summary>
    [Table("SYS_Roles")]
    internal class RoleEntity
    {
        [Key, StringLength(50)]
        public string RoleName { get; set; }

        [StringLength(256)]
        public string Description { get; set; }

        public ICollection<UserEntity> Users { get; set; }
    }

    /// <summary>
    /// Preference item of a user
    /// </summary>
    [Table("SYS_UserPreferences")]
    internal class UserPreferenceEntity
    {
        [Key, Column(Order = 0)]
        public Guid UserId { get; set; }

        [Key, Column(Order = 1), StringLength(100)]
        public string Key { get; set; }

        [StringLength(1024)]
        public string Value { get; set; }
    }
}
