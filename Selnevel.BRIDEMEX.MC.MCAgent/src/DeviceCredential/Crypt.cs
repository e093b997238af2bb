/*
 * Encrypts and decrypts credential strings with AES. Both the key and the IV come from PBKDF2
 * (Rfc2898DeriveBytes) over the caller's password joined with a configured identifier, using a
 * configured salt and an iteration count that depends on the password. Strings go through UTF-8 on
 * both sides, and a null input yields an empty byte array rather than null.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Selnevel.BRIDEMEX.MC.Commons.CryptUtils;

namespace Selnevel.BRIDEMEX.MC.MCAgent.DeviceCredential
{
    internal static class Crypt
    {
        /// <summary>
        /// The three settings are read once, at type initialization; a salt setting that Guid.Parse
        /// rejects makes every later use of the class throw TypeInitializationException.
        /// </summary>
        private static string s_identifier = Program.ConfigProvider.GetConfig("Identifier");

        private static byte[] s_salt = Guid.Parse(Program.ConfigProvider.GetConfig("NaCl")).ToByteArray();

        private static string s_repetition = Program.ConfigProvider.GetConfig("Repetition");

        public static string DecStr(string pass, byte[] data)
        {
            return System.Text.Encoding.UTF8.GetString(Decrypt(pass, data));
        }

        public static byte[] EncStr(string pass, string data)
        {
            return Encrypt(pass, data == null ? null : System.Text.Encoding.UTF8.GetBytes(data));
        }

        private static byte[] Decrypt(string pass, byte[] data)
        {
            return Transform(pass, data, aes => aes.CreateDecryptor);
        }

        private static byte[] Encrypt(string pass, byte[] data)
        {
            return Transform(pass, data, aes => aes.CreateEncryptor);
        }

        /// <summary>
        /// Key bytes are taken before IV bytes because arguments are evaluated left to right; with
        /// the default 256-bit key and 128-bit block that is 32 bytes, then 16, and encrypt and
        /// decrypt depend on this identical order.
        /// </summary>
        private static byte[] Transform(string pass, byte[] data, Func<Aes, Func<byte[], byte[], ICryptoTransform>> transformFactory)
        {
            if (data == null) return Array.Empty<byte>();
            using (var aes = Aes.Create())
            using (var deriveBytes = Get2898Bytes(pass))
            using (var memoryStream = new MemoryStream())
            using (var cryptoStream = new CryptoStream(memoryStream, transformFactory(aes)(deriveBytes.GetBytes(aes.KeySize / 8), deriveBytes.GetBytes(aes.BlockSize / 8)),
                CryptoStreamMode.Write))
            {
                cryptoStream.Write(data, 0, data.Length);
                // FlushFinalBlock writes the padded last block; closing the CryptoStream also
                // closes the MemoryStream, but ToArray still works on a closed MemoryStream.
                cryptoStream.FlushFinalBlock();
                cryptoStream.Close();

                return memoryStream.ToArray();
            }
        }

        private static Rfc2898DeriveBytes Get2898Bytes(string pass)
        {
            // Iterations range from 97 to 1105: if ComputeCrc16 returned 2100, then 2100 % 1009 =
            // 82 and the count is 179.
            return new Rfc2898DeriveBytes(pass + s_identifier, s_salt, CryptHelper.ComputeCrc16(s_repetition + pass) % 1009 + 97);
        }
    }
}
