using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Selnevel.BRIDEMEX.MC.Commons.CryptUtils;

namespace Selnevel.BRIDEMEX.MC.Account.DBModel
{
    /// <summary>
    /// User account
    /// </summary>
    [Table("SYS_Users")]
    internal class UserEntity
    {
        private const int SaltLength = 16;
        private const int HashLength = 32;
        private const int Iterations = 10000;
        private static readonly TimeSpan TicketLifetime = TimeSpan.FromHours(24);

        public UserEntity()
        { }

        /// <summary>
        /// New user with a new ID and the password hashed.
        /// </summary>
        public UserEntity(string i_name, string i_password)
        {
            UserId = Guid.NewGuid();
            UserName = i_name;
            SetPassword(i_password);
        }

        [Key]
        public Guid UserId { get; set; }

        [Required, StringLength(256)]
        public string UserName { get; set; }

        /// <summary>PBKDF2 hash of the password (Base64); null for LDAP users.</summary>
        [StringLength(100)]
        public string PasswordHash { get; set; }

        [StringLength(100)]
        public string PasswordSalt { get; set; }

        public bool AnyRegion { get; set; }

        public DateTime CreationDate { get; set; }

        public DateTime LastPasswordChangedDate { get; set; }

        public DateTime? LastLoginDate { get; set; }

        public DateTime LockUntil { get; set; }

        /// <summary>SHA-256 of the password reset ticket (Base64).</summary>
        [StringLength(100)]
        public string Ticket { get; set; }

        public DateTime? TicketExpire { get; set; }

        public ICollection<RoleEntity> Roles { get; set; } = new List<RoleEntity>();

        public ICollection<UserProfileEntity> Profiles { get; set; } = new List<UserProfileEntity>();

        /// <summary>
        /// Test the password.
        /// </summary>
        public bool Validate(string i_password)
        {
            if (i_password == null || PasswordHash == null || PasswordSalt == null)
            {
                return false;
            }
            var hash = Hash(i_password, Convert.FromBase64String(PasswordSalt));
            return CryptographicEquals(hash, Convert.FromBase64String(PasswordHash));
        }

        /// <summary>
        /// Set the password (hash with a new salt); null clears it.
        /// </summary>
        public void SetPassword(string i_password)
        {
            if (i_password == null)
            {
                PasswordHash = PasswordSalt = null;
                return;
            }
            var salt = CryptHelper.CreateRandomBytes(SaltLength);
            PasswordSalt = Convert.ToBase64String(salt);
            PasswordHash = Convert.ToBase64String(Hash(i_password, salt));
        }

        public bool HasRole(string i_role)
        {
            return Roles != null && Roles.Any(r => r.RoleName == i_role);
        }

        /// <summary>
        /// Create a one-time ticket to reset the password; only its hash is kept.
        /// </summary>
        public string CreatePasswordResetTicket()
        {
            var ticket = Convert.ToBase64String(CryptHelper.CreateRandomBytes(24)).Replace('+', '-').Replace('/', '_');
            Ticket = HashTicket(ticket);
            TicketExpire = DateTime.UtcNow + TicketLifetime;
            return ticket;
        }

        /// <summary>
        /// Verify the ticket; the ticket is cleared either way (one-time use).
        /// </summary>
        public bool VerifyTicket(string i_ticket)
        {
            var valid = Ticket != null && i_ticket != null && TicketExpire >= DateTime.UtcNow && HashTicket(i_ticket) == Ticket;
            ClearTicket();
            return valid;
        }

        public void ClearTicket()
        {
            Ticket = null;
            TicketExpire = null;
        }

        private static byte[] Hash(string i_password, byte[] i_salt)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(i_password), i_salt, Iterations))
            {
                return pbkdf2.GetBytes(HashLength);
            }
        }

        private static string HashTicket(string i_ticket)
        {
            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(i_ticket)));
            }
        }

        private static bool CryptographicEquals(byte[] a, byte[] b)
        {
            var diff = a.Length ^ b.Length;
            for (var i = 0; i < a.Length && i < b.Length; i++)
            {
                diff |= a[i] ^ b[i];
            }
            return diff == 0;
        }
    }

    /// <summary>
    /// Profile item of a user: a string or a number value.
    /// </summary>
    [Table("SYS_UserProfiles")]
    internal class UserProfileEntity
    {
        [Key, Column(Order = 0)]
        public Guid UserId { get; set; }

        [Key, Column(Order = 1), StringLength(100)]
        public string Key { get; set; }

        [StringLength(1024)]
        public string SValue { get; set; }

        public long? NValue { get; set; }
    }
}
