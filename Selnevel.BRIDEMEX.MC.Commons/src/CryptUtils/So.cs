/*
 * Packs any object into a self-contained encrypted byte array and unpacks it again. The object is
 * serialized to JSON and encrypted with AES under a key derived from a random password, salt and
 * iteration seed, and those three travel unencrypted at the front of the array. A CRC-16 of the
 * plaintext at the end makes UnPack return null when the decrypted data does not match.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Commons.CryptUtils
{
    /// <summary>
    /// So stands for Security by Obscurity.
    /// </summary>
    public static class So
    {
        #region Another Password Based Encryption Util
        public static byte[] Pack(object o)
        {
            var data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(o));
            var p = CryptHelper.CreateRandomBytes(16);
            var s = CryptHelper.CreateRandomBytes(16);
            var i = CryptHelper.CreateRandomBytes(4);
            var d = C(p, s, i, data, c => c.CreateEncryptor);
            var crc = CryptHelper.ComputeCrc16(data);

            // The layout is 16 password bytes, 16 salt bytes, a 4-byte seed, the ciphertext, and
            // then the 2-byte CRC in BitConverter byte order. A 10-byte JSON text pads to one
            // 16-byte block, which gives 54 bytes in all.
            return p.Concat(s).Concat(i).Concat(d).Concat(BitConverter.GetBytes(crc)).ToArray();
        }

        public static T UnPack<T>(byte[] o) where T : class
        {
            var p = o.Take(16).ToArray();
            var s = o.Skip(16).Take(16).ToArray();
            var i = o.Skip(32).Take(4).ToArray();
            var d = o.Skip(36).Take(o.Length - 38).ToArray();
            var crc = BitConverter.ToUInt16(o.Skip(o.Length - 2).Take(2).ToArray(), 0);
            var data = C(p, s, i, d, c => c.CreateDecryptor);
            if (crc == CryptHelper.ComputeCrc16(data))
            {
                return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data));
            }
            return null;
        }

        private static byte[] C(byte[] p, byte[] s, byte[] i, byte[] d, Func<Aes, Func<byte[], byte[], ICryptoTransform>> f)
        {
            // The seed modulo 503 lies in -502 to 502 and is made non-negative, so the iteration
            // count runs from 211 to 713. A seed of -1000 gives -497, then 497, then 708.
            int rep = BitConverter.ToInt32(i, 0) % 503;
            if (rep < 0)
            {
                rep = -rep;
            }

            var rfc2898DeriveBytes = new Rfc2898DeriveBytes(p, s, rep + 211);

            // Create a Rijndael object
            var rijndael = Aes.Create();

            // Write the encrypted data to a MemoryStream
            var mStream = new MemoryStream();
            // Key and IV are taken in turn from the same PBKDF2 stream, so the same password, salt
            // and seed always reproduce both.
            var cs = new CryptoStream(mStream, f(rijndael)(rfc2898DeriveBytes.GetBytes(rijndael.KeySize / 8), rfc2898DeriveBytes.GetBytes(rijndael.BlockSize / 8)), CryptoStreamMode.Write);
            cs.Write(d, 0, d.Length);
            cs.FlushFinalBlock();
            cs.Close();

            return mStream.ToArray();
        }
        #endregion
    }
}
