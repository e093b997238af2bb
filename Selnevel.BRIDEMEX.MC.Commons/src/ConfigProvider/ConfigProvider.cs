/*
 * Encrypts and decrypts single configuration values with AES, deriving key and IV from a given
 * password plus three values kept in static fields. Those values are read from a provider's
 * "Identifier", "NaCl" and "Repetition" entries, so LoadInitialData or Initialize must run before
 * En or De.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.IO;
using Selnevel.BRIDEMEX.MC.Commons.CryptUtils;
using System.Text;
using System.Linq.Expressions;

namespace Selnevel.BRIDEMEX.MC.Commons.ConfigProvider
{
    public static class ConfigProvider
    {
        #region Consts
        public const string PrefixSecureKey = "$";
        #endregion

        private static string p_;
        private static byte[] s_;
        private static string i_;

        internal static bool IsSecureKey(string key)
        {
            return key.StartsWith(PrefixSecureKey);
        }

        internal static byte[] De(string p, byte[] d)
        {
            return C(p, d, c => c.CreateDecryptor);
        }

        internal static byte[] En(string p, byte[] d)
        {
            return C(p, d, c => c.CreateEncryptor);
        }

        /// <summary>
        /// Chooses encryption or decryption through f; a null d gives null.
        /// </summary>
        private static byte[] C(string p, byte[] d, Func<Aes, Func<byte[], byte[], ICryptoTransform>> f)
        {
            if (d == null)
            {
                return null;
            }
            // Create a Rijndael object
            var rijndael = Aes.Create();
            var rfc2898DeriveBytes = Get2898Bytes(p);
            // Write the encrypted data to a MemoryStream
            var mStream = new MemoryStream();
            // Key and IV are read in turn from one PBKDF2 stream: with the default 256-bit key,
            // that is 32 key bytes followed by a 16-byte IV.
            var cs = new CryptoStream(mStream, f(rijndael)(rfc2898DeriveBytes.GetBytes(rijndael.KeySize / 8), rfc2898DeriveBytes.GetBytes(rijndael.BlockSize / 8)), CryptoStreamMode.Write);
            cs.Write(d, 0, d.Length);
            cs.FlushFinalBlock();
            cs.Close();

            return mStream.ToArray();
        }

        private static Rfc2898DeriveBytes Get2898Bytes(string p)
        {
            // The password is p followed by the stored identifier, and the salt is the 16 bytes of
            // the stored GUID. The iteration count is the CRC-16 of the repetition text plus p,
            // taken modulo 1009, plus 97, which gives 97 to 1105.
            return new Rfc2898DeriveBytes(p + p_, s_, CryptHelper.ComputeCrc16(i_ + p) % 1009 + 97);
        }

        internal static void LoadInitialData(IConfigProvider provider)
        {
            p_ = provider.GetConfig("Identifier");
            s_ = Guid.Parse(provider.GetConfig("NaCl")).ToByteArray();
            i_ = provider.GetConfig("Repetition");
        }

        internal static void Initialize(IConfigProvider provider)
        {
            // Every entry gets a fresh GUID, so values encrypted under the earlier ones can no
            // longer be decrypted.
            provider.SetConfig("Identifier", Guid.NewGuid().ToString());
            provider.SetConfig("NaCl", Guid.NewGuid().ToString());
            provider.SetConfig("Repetition", Guid.NewGuid().ToString());
            LoadInitialData(provider);
        }
    }
}
