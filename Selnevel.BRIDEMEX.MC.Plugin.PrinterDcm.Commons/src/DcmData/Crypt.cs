using System.Security.Cryptography;
using System.Text;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData
{
    /// <summary>
    /// Keys and cipher of the encrypted elements of dcm.xml: AES-CBC with a zero IV and zero
    /// padding to the block, so equal values give equal text and the cipher length is the padded
    /// length.
    /// </summary>
    public static class Crypt
    {
        /// <summary>AES-256 key: SHA-256 of the UTF-8 password.</summary>
        public static byte[] GetKey(string password)
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(password));
            }
        }

        /// <summary>NCA devices use AES-128: the first 16 bytes of the same hash.</summary>
        public static byte[] GetKeyNca(string password)
        {
            var key = new byte[16];
            System.Array.Copy(GetKey(password), key, key.Length);
            return key;
        }

        internal static byte[] Encrypt(byte[] key, byte[] data)
        {
            using (var aes = Create(key, PaddingMode.Zeros))
            using (var t = aes.CreateEncryptor())
            {
                return t.TransformFinalBlock(data, 0, data.Length);
            }
        }

        /// <summary>Throws CryptographicException when data is not whole blocks.</summary>
        internal static byte[] Decrypt(byte[] key, byte[] data)
        {
            using (var aes = Create(key, PaddingMode.None))
            using (var t = aes.CreateDecryptor())
            {
                return t.TransformFinalBlock(data, 0, data.Length);
            }
        }

        private static Aes Create(byte[] key, PaddingMode padding)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = padding;
            aes.Key = key;
            aes.IV = new byte[16];
            return aes;
        }
    }
}
