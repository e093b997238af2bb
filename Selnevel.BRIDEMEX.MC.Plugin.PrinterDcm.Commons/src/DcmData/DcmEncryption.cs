/*
 * Encrypts and decrypts byte arrays with AES in GCM mode through AuthenticatedAesCng. Encryption
 * creates a fresh IV on every call and returns both the IV and the authentication tag through out
 * parameters. The caller must keep the IV and tag with the ciphertext, because DecryptByte_AESGCM
 * needs the same key, IV and tag to recover the data.
 */
using System.IO;
using System.Security.Cryptography;
using Security.Cryptography;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData
{
    public static class DcmEncryption
    {
        /// <summary>Encrypts bytes with AES-GCM</summary>
        /// <param name="i_key">key</param>
        /// <param name="i_src">src</param>
        /// <param name="o_iv">iv</param>
        /// <param name="o_tag">tag</param>
        /// <returns>encrypted bytes</returns>
        public static byte[] EncryptByte_AESGCM(byte[] i_key, byte[] i_src, out byte[] o_iv, out byte[] o_tag)
        {
            using AuthenticatedAesCng aes = new ();
            aes.CngMode = CngChainingMode.Gcm;
            // GCM works as a stream mode, so no padding is used and the ciphertext is exactly as
            // long as the input.
            aes.Padding = PaddingMode.None;
            aes.Key = i_key;
            // A new random IV on each call means that encrypting the same data twice under one key
            // gives different output.
            aes.GenerateIV();
            o_iv = aes.IV;

            using MemoryStream ms = new ();
            using ICryptoTransform encryptor = aes.CreateEncryptor();
            using CryptoStream cs = new (ms, encryptor, CryptoStreamMode.Write);

            cs.Write(i_src, 0, i_src.Length);
            cs.FlushFinalBlock();
            var ret = ms.ToArray();
            // The tag is complete only after FlushFinalBlock has processed the last block, so it
            // is read after that call.
            o_tag = ((IAuthenticatedCryptoTransform)encryptor).GetTag();
            return ret;
        }

        /// <summary>Decrypts bytes with AES-GCM</summary>
        /// <param name="i_key">key</param>
        /// <param name="i_src">src</param>
        /// <param name="i_iv">iv</param>
        /// <param name="i_tag">tag</param>
        /// <returns>byte data</returns>
        public static byte[] DecryptByte_AESGCM(byte[] i_key, byte[] i_src, byte[] i_iv, byte[] i_tag)
        {
            using AuthenticatedAesCng aes = new ();
            aes.CngMode = CngChainingMode.Gcm;
            // The expected tag is set on the algorithm before the decryptor is created, so the
            // decryptor is built with it.
            aes.Tag = i_tag;
            aes.Padding = PaddingMode.None;

            using MemoryStream ms = new ();
            using ICryptoTransform decryptor = aes.CreateDecryptor(i_key, i_iv);
            using CryptoStream cs = new (ms, decryptor, CryptoStreamMode.Write);

            cs.Write(i_src, 0, i_src.Length);
            // FlushFinalBlock finishes decryption of the last block and the check against the
            // supplied tag.
            cs.FlushFinalBlock();

            return ms.ToArray();
        }
    }
}
