using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.commons
{
    /// <summary>
    /// Provides encryption and decryption.
    /// </summary>
    public static class AddressCrypt
    {
        #region Constants

        /// <summary>
        /// Number of iterations to strenghten the key.
        /// </summary>
        private const int PBE_ITERATIONS = 1000;

        /// <summary>
        /// Byte length of the generated key.
        /// </summary>
        private const int PBE_KEYLENGTH = 32;

        /// <summary>
        /// Maximum block length in bytes allowed when encrypting the message.
        /// </summary>
        private const int BLOCK_SIZE_IN_BYTES = 48;

        /// <summary>
        /// Bit length of the cipher key used by the service provider.
        /// </summary>
        private const int KEY_LENGTH = 128;

        /// <summary>
        /// Sets the encryption block size used by the service provider.
        /// </summary>
        private const int BLOCK_SIZE = 128;

        #endregion

        #region Private properties

        /// <summary>
        /// Salt used to create key from plain text password.
        /// </summary>
        private static readonly byte[] PBE_SALT = new byte[32];

        #endregion

        #region Public methods

        /// <summary>
        /// Get key of level1 encryption and decryption. 
        /// </summary>
        /// <returns>key</returns>
        public static byte[] GetKeyLevel1(string key)
        {
            // An empty key is rejected just like a null one, and both cases throw
            // ArgumentNullException.
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key", "key cannot be a null reference");
            }

            // ASCII encoding turns each non-ASCII character into '?'. Keys that differ only in
            // those characters therefore hash to the same value.
            byte[] rgbKey = Encoding.ASCII.GetBytes(key);
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // MD5 yields 16 bytes, which matches the 128-bit key size set on the AES provider
            // below.
            return md5.ComputeHash(rgbKey);
        }

        /// <summary>
        /// Gets a cipher key from encryption and decryption.
        /// </summary>
        /// <param name="key">plain text password</param>
        /// <returns>cipher key</returns>
        public static byte[] GetKeyLevel2(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key", "key cannot be a null reference");
            }

            // The limit counts UTF-8 bytes, not characters. For example, 16 three-byte characters
            // make 48 bytes and pass, while 17 fail.
            if (Encoding.UTF8.GetBytes(key).Length > BLOCK_SIZE_IN_BYTES)
            {
                throw new ArgumentException("Password is longer than 48-octet.");
            }

            // The salt and iteration count are constants, so the same password always derives the
            // same 32-byte key.
            using (Rfc2898DeriveBytes rfc = new Rfc2898DeriveBytes(key, PBE_SALT))
            {
                rfc.IterationCount = PBE_ITERATIONS;
                return rfc.GetBytes(PBE_KEYLENGTH);
            }
        }

        /// <summary>
        /// Encrypts plain text with level 1 encryption.
        /// </summary>
        /// <param name="key">The private key.</param>
        /// <param name="src">The string containing the data to encrypt.</param>
        /// <exception cref="System.ArgumentNullException">key can not be null.
        /// or
        /// src can not be null.</exception>
        /// <returns>Encrypted string.</returns>
        public static string EncryptLevel1(byte[] key, string src)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key", "key cannot be a null reference");
            }

            if (src == null)
            {
                throw new ArgumentNullException("src", "src cannot be a null reference");
            }

            byte[] iv = GetIV();
            using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
            {
                aes.KeySize = KEY_LENGTH;
                aes.Padding = GetPaddingMode();
                aes.BlockSize = BLOCK_SIZE;

                // The key array passed here sets the AES key length: 16 bytes from GetKeyLevel1,
                // 32 bytes from GetKeyLevel2.
                using (ICryptoTransform encryptor = aes.CreateEncryptor(key, iv))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                        {
                            // Convert plain text string to byte[], and add SHA1 hash after text.
                            byte[] srcBytes = System.Text.Encoding.UTF8.GetBytes(src);
                            SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider();
                            byte[] hash = sha.ComputeHash(srcBytes);

                            // Encrypt plain text
                            cs.Write(srcBytes, 0, srcBytes.Length);
                            // FlushFinalBlock pads the data and writes the last cipher block to ms
                            // before the hash is appended. The output is the cipher text followed
                            // by 20 plain SHA1 bytes. For example, 5 bytes of text give 16 + 20 =
                            // 36 bytes, which is 48 Base64 characters.
                            cs.FlushFinalBlock();

                            //Write hash
                            for (int i = 0; i < hash.Length; i++)
                            {
                                // The hash is written straight to ms, bypassing the cipher.
                                // DecryptLevel1 depends on this unencrypted 20-byte tail.
                                ms.WriteByte(hash[i]);
                            }

                            cs.Close();
                            // MemoryStream.ToArray still works after cs.Close has closed ms.
                            byte[] encbuff = ms.ToArray();

                            return Convert.ToBase64String(encbuff, 0, encbuff.Length);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Encrypts plain text with level 2 encryption.
        /// </summary>
        /// <param name="key">The private key.</param>
        /// <param name="src">The string containing the data to encrypt.</param>
        /// <exception cref="System.ArgumentNullException">key can not be null.
        /// or
        /// src can not be null.</exception>
        /// <returns>Encrypted string.</returns>
        public static string EncryptLevel2(byte[] key, string src)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key", "key cannot be a null reference");
            }

            if (src == null)
            {
                throw new ArgumentNullException("src", "src cannot be a null reference");
            }

            byte[] iv = GetIV();
            using (ICryptoTransform encryptor = new AesCryptoServiceProvider
            {
                KeySize = KEY_LENGTH,
                BlockSize = BLOCK_SIZE,
                Padding = GetPaddingMode()
            }.CreateEncryptor(key, iv))
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    {
                        byte[] srcBytes = System.Text.Encoding.UTF8.GetBytes(src);

                        // Encrypt plain text
                        cs.Write(srcBytes, 0, srcBytes.Length);
                        // The output holds only cipher text. For example, 5 bytes of text pad to
                        // 16 bytes, which is 24 Base64 characters.
                        cs.FlushFinalBlock();
                        cs.Close();
                    }
                    byte[] encbuff = ms.ToArray();
                    return Convert.ToBase64String(encbuff, 0, encbuff.Length);
                }
            }
        }

        /// <summary>
        /// Decrypts an encrypted string with level 1 encryption.
        /// </summary>
        /// <param name="key">The private key.</param>
        /// <param name="src">The string to decrypt.</param>
        /// <exception cref="System.ArgumentNullException">key can not be null.
        /// or
        /// src can not be null.</exception>
        /// <returns>decrypted string.</returns>
        public static string DecryptLevel1(byte[] key, string src)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key", "key cannot be a null reference");
            }

            if (src == null)
            {
                throw new ArgumentNullException("src", "src cannot be a null reference");
            }

            byte[] padbuff;
            MemoryStream ms = new MemoryStream();
            byte[] iv = GetIV();
            using (ICryptoTransform decryptor = new AesCryptoServiceProvider
            {
                KeySize = KEY_LENGTH,
                Padding = GetPaddingMode(),
                BlockSize = BLOCK_SIZE
            }.CreateDecryptor(key, iv))
            {
                using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Write))
                {
                    // The trailing 20 bytes hold the SHA1 hash of the plain text.
                    byte[] buff = Convert.FromBase64String(src);
                    // Only the bytes before the 20-byte hash tail are decrypted. Input shorter
                    // than 20 bytes gives a negative count and throws.
                    cs.Write(buff, 0, buff.Length - 20);
                    // Closing the stream completes the final block and strips the PKCS7 padding. A
                    // wrong key or damaged input usually throws CryptographicException at this
                    // point.
                    cs.Close();
                    padbuff = ms.ToArray();

                    return Encoding.UTF8.GetString(padbuff);
                }
            }
        }

        /// <summary>
        /// Decrypts an encrypted string with level 2 encryption.
        /// </summary>
        /// <param name="key">The private key.</param>
        /// <param name="src">The string to decrypt.</param>
        /// <exception cref="System.ArgumentNullException">key can not be null.
        /// or
        /// src can not be null.</exception>
        /// <returns>The decrypted string.</returns>
        public static string DecryptLevel2(byte[] key, string src)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key", "key cannot be a null reference");
            }

            if (src == null)
            {
                throw new ArgumentNullException("src", "src cannot be a null reference");
            }

            byte[] padbuff;
            using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
            {
                byte[] iv = GetIV();
                aes.KeySize = KEY_LENGTH;
                aes.BlockSize = BLOCK_SIZE;
                aes.Padding = GetPaddingMode();
                using (ICryptoTransform decryptor = aes.CreateDecryptor(key, iv))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Write))
                        {

                            byte[] buff = Convert.FromBase64String(src);
                            cs.Write(buff, 0, buff.Length);
                            cs.Close();
                        }
                        // Read after cs is disposed, so the final block has been written and the
                        // padding removed.
                        padbuff = ms.ToArray();
                    }
                }
            }

            return Encoding.UTF8.GetString(padbuff);
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Get initialization vector.
        /// </summary>
        /// <returns>Initialization vector.</returns>
        private static byte[] GetIV()
        {
            // ABM provides fixed iv
            return new byte[16];
        }

        /// <summary>
        /// Gets the padding mode.
        /// </summary>
        /// <returns>Padding Mode.</returns>
        private static PaddingMode GetPaddingMode()
        {
            // Encryption and decryption must use the same padding. Changing it makes values stored
            // earlier unreadable.
            return PaddingMode.PKCS7;
        }
        #endregion
    }
}
