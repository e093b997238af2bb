using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Selnevel.BRIDEMEX.MC.SelfHostHTTPServer.JsonMembership
{
    /// <summary>
    /// Shape of accounts.json: a "users" array and a "roles" array.
    /// </summary>
    internal class MembershipModel
    {
        [JsonProperty("users")]
        internal ICollection<User> Users { get; set; } = new List<User>();

        [JsonProperty("roles")]
        internal ICollection<string> Roles { get; set; } = new List<string>();
    }

    /// <summary>
    /// The class to describe User.
    /// </summary>
    public partial class User
    {
        /// <summary>
        /// Constructor of class User.
        /// </summary>
        public User() { }

        /// <summary>
        /// Constructor of class User.
        /// </summary>
        /// <param name="name">User name.</param>
        /// <param name="pass">User password.</param>
        public User(string name, string pass)
        {
            UserName = name;
            SetPassword(pass);
        }

        /// <summary>
        /// UserName of user.
        /// </summary>
        [JsonProperty("username")]
        public string UserName { get; set; }

        /// <summary>
        /// UserId of user.
        /// </summary>
        [JsonProperty("userId")]
        public Guid UserId { get; set; } = Guid.NewGuid();

        /// <summary>
        /// User roles.
        /// </summary>
        [JsonProperty("roles")]
        internal ICollection<string> Roles { get; set; } = new List<string>();

        /// <summary>
        /// Hex salt. An empty string marks an unsalted legacy hash. Null means no salt yet, so the
        /// next HashPassword generates one.
        /// </summary>
        [JsonProperty("nacl")]
        private string NaCl { get; set; }

        [JsonProperty("hash")]
        private string Hash { get; set; }

        /// <summary>
        /// Validate password.
        /// </summary>
        /// <param name="password">Password to validate.</param>
        /// <returns>True for pass false for fail.</returns>
        public bool Validate(string password)
        {
            // Hashes with the stored salt. A match against an unsalted hash is replaced in memory
            // with a salted one.
            bool result = Hash.Equals(HashPassword(password));
            if (result && NaCl.Length == 0)
            {
                SetPassword(password);
            }
            return result;
        }

        private void SetPassword(string password)
        {
            // Clearing the salt forces a new one. A null password is hashed as the empty string.
            NaCl = null;
            Hash = HashPassword(password ?? string.Empty);
        }

        private string HashPassword(string i_password)
        {
            if (NaCl == null)
            {
                using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
                {
                    // 50 random bytes give 100 hex characters. The password is inserted after the
                    // first 32 of them: salt[0..32) + password + salt[32..100).
                    byte[] salt = new byte[50];
                    rng.GetBytes(salt);
                    NaCl = BytesToHexString(salt);
                }
            }

            if (NaCl.Length == 0)
            {
                // Plain SHA-256 hex, used only for stored hashes with an empty salt.
                return BytesToHexString(Sha256Hash(i_password));
            }
            else
            {

                return BytesToHexString(Sha256Hash(NaCl.Substring(0, 32) + i_password + NaCl.Substring(32)));
            }
        }

        private static string BytesToHexString(byte[] hash)
        {
            // Two lower-case hex digits per byte, so a 32-byte digest becomes 64 characters.
            // Hash.Equals is case-sensitive, so stored hashes must use lower case.
            return hash.Aggregate(new StringBuilder(), (acc, b) => acc.Append(b.ToString("x2"))).ToString();
        }

        /// <summary>
        /// This method calculate sha256 hash.
        /// </summary>
        /// <param name="i_data">The source bytes to calculate.</param>
        private static byte[] Sha256Hash(byte[] i_data)
        {
            try
            {
                // The SHA256CryptoseviceProvide works in FIPS 140-2 environment
                using (SHA256CryptoServiceProvider sha = new SHA256CryptoServiceProvider())
                {
                    return sha.ComputeHash(i_data);
                }
            }
            catch (PlatformNotSupportedException)
            {
                // Fallback when the CSP class is unavailable. Writing through a CryptoStream into
                // Stream.Null feeds the hash, and sha.Hash is read after FlushFinalBlock.
                using (SHA256 sha = SHA256.Create())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(System.IO.Stream.Null, sha, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(i_data, 0, i_data.Length);
                        cryptoStream.FlushFinalBlock();
                        cryptoStream.Close();
                        return sha.Hash;
                    }
                }
            }
        }

        /// <summary>
        /// This method calculate sha256 hash.
        /// </summary>
        /// <param name="i_data">The source string to calculate.</param>
        private static byte[] Sha256Hash(string i_data)
        {
            // Os is following spec of utf-8 to convert string to byte array.
            return Sha256Hash(Encoding.UTF8.GetBytes(i_data));
        }
    }
}
