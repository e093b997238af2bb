/*
 * Holds small cryptographic helpers: a table-driven CRC-16, HMAC-SHA256 over UTF-8 text, and
 * random bytes from the platform's cryptographic generator.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Selnevel.BRIDEMEX.MC.Commons.CryptUtils
{
    public static class CryptHelper
    {
        #region CRC16
        private const UInt16 polynomial = 0xa001;
        /// <summary>
        /// Holds 256 entries, one per byte value, built once in the static constructor from the
        /// reflected polynomial.
        /// </summary>
        private static readonly UInt16[] s_table;

        static CryptHelper()
        {
            s_table = Enumerable.Range(0, 256).Select(i =>
            {
                UInt16 value = 0;
                UInt16 temp = (UInt16)i;
                for (byte j = 0; j < 8; ++j)
                {
                    value = ((value ^ temp) & 1) != 0 ? (UInt16)((value >> 1) ^ polynomial) : (UInt16)(value >> 1);
                    temp >>= 1;
                }
                return value;
            }).ToArray();
        }

        public static UInt16 ComputeCrc16(byte[] bytes)
        {
            // Reflected CRC-16 that starts at 0 and has no final XOR. Each byte XORed with the low
            // byte of the running value picks a table entry, which is then XORed with the value
            // shifted right by eight. An empty array gives 0.
            return bytes.Aggregate((UInt16)0, (c, b) => (UInt16)((c >> 8) ^ s_table[(byte)(c ^ b)]));
        }

        public static UInt16 ComputeCrc16(string str)
        {
            return CryptHelper.ComputeCrc16(Encoding.UTF8.GetBytes(str));
        }
        #endregion

        #region HMAC
        public static byte[] ComputeHmacSha256(byte[] i_key, string i_msg)
        {
            using (var hmac = new HMACSHA256(i_key))
            {
                // The result is always 32 bytes.
                return hmac.ComputeHash(Encoding.UTF8.GetBytes(i_msg));
            }
        }
        #endregion

        #region Random
        public static byte[] CreateRandomBytes(int i_length)
        {
            using (var rng = new RNGCryptoServiceProvider())
            {
                byte[] data = new byte[i_length];
                rng.GetBytes(data);
                return data;
            }
        }
        #endregion
    }
}
