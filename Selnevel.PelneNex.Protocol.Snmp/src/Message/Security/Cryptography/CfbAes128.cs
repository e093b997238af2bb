/*
 * Performs AES-128 encryption and decryption in CFB mode with a key cut from a localized privacy
 * key and an IV built from engine boots, engine time and an 8-byte salt. CreateSalt supplies salts
 * from a process-wide counter that is seeded once from a cryptographic random generator and then
 * incremented. Encrypt and Decrypt check their arguments, take the first 16 key bytes, assemble
 * the 16-byte IV and run a CFB loop that feeds one block at a time through an ECB encryptor.
 * Output is exactly as long as the input, with no padding.
 */
using System;
using System.Security.Cryptography;
using System.Net;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Security.Cryptography
{
    /// <summary>
    /// Provides AES128 encrypt function.
    /// </summary>
    /// <remarks>
    /// This class produces partial results of jsrsasign.js.
    /// The constitution of buffer was not understood, because only complicated specifications existed as those of IV
    /// and SALT.
    /// </remarks>
    public class CfbAes128 : ICryptography
    {
        /// <summary>
        /// LocalPrivacyPassword length required in this class
        /// </summary>
        private const int REQUIRED_LOCALPRIVACYPASSWORD_LENGTH = 16;

        /// <summary>
        /// SALT length required in this class
        /// </summary>
        private const int SALT_LENGTH = 8;

        /// <summary>
        /// KEY length required in this class
        /// </summary>
        private const int KEY_LENGTH = 16;

        /// <summary>
        /// IV length required in this class
        /// </summary>
        private const int IV_LENGTH = 16;

        /// <summary>
        /// Block length required in this class
        /// </summary>
        private const int BLOCK_LENGTH = 16;

        /// <summary>
        /// Salt.
        /// </summary>
        private static ulong m_salt = 0;

        /// <summary>
        /// Lock method call.
        /// </summary>
        private static object sync = new object();

        /// <summary>
        /// The count for salt is obtained.
        /// </summary>
        /// <returns>Salt.</returns>
        public byte[] CreateSalt()
        {
            byte[] salt;

            // The lock serialises seeding and incrementing of the static counter shared by all
            // instances and threads.
            lock (sync)
            {
                // Zero marks the counter as not yet seeded, so the first call draws random bytes
                // instead of incrementing.
                if (m_salt == 0)
                {
                    salt = new byte[SALT_LENGTH];

                    using (var rng = RandomNumberGenerator.Create())
                    {
                        rng.GetBytes(salt);
                    }

                    // The random bytes become the counter in host byte order; the same bytes,
                    // reversed below on little-endian hosts, are returned.
                    m_salt = BitConverter.ToUInt64(salt, 0);
                }
                else
                {
                    if (m_salt >= ulong.MaxValue)
                    {
                        // Wrapping to 1 rather than 0 keeps the counter from reading as unseeded.
                        m_salt = 1;
                    }
                    else
                    {
                        m_salt++;
                    }

                    salt = BitConverter.GetBytes(m_salt);
                }

                // On little-endian hosts this makes an incremented salt big-endian: a counter of 5
                // is returned as seven zero bytes followed by 05.
                if (BitConverter.IsLittleEndian == true)
                {
                    Array.Reverse(salt);
                }
            }

            return salt;
        }

        /// <summary>
        /// Encrypt source using localPrivacyPassword and salt.
        /// </summary>
        /// <param name="i_source">Source.</param>
        /// <param name="i_localPrivacyPassword">LocalPrivacyPassword.</param>
        /// <param name="i_engineBoots">EngineBoots.</param>
        /// <param name="i_engineTime">EngineTime.</param>
        /// <param name="i_salt">Salt.</param>
        /// <returns>Encrypted data</returns>
        public byte[] Encrypt(byte[] i_source, byte[] i_localPrivacyPassword, int i_engineBoots, int i_engineTime, byte[] i_salt)
        {
            if (i_source == null)
            {
                throw new System.ArgumentNullException();
            }

            if (i_localPrivacyPassword == null)
            {
                throw new System.ArgumentNullException();
            }

            // Keys longer than 16 bytes are accepted; only the first 16 are used.
            if (i_localPrivacyPassword.Length < REQUIRED_LOCALPRIVACYPASSWORD_LENGTH)
            {
                throw new System.ArgumentException();
            }

            if (i_salt == null)
            {
                throw new System.ArgumentNullException();
            }

            // The salt must be exactly 8 bytes because it fills the last half of the 16-byte IV.
            if (SALT_LENGTH != i_salt.Length)
            {
                throw new System.ArgumentException();
            }

            byte[] secretKey = this.createSecretKey(i_localPrivacyPassword);
            byte[] initialVector = this.createInitialVector(i_engineBoots, i_engineTime, i_salt);

            return CfbAes128.Aes128CfbEncrypt(i_source, secretKey, initialVector);
        }

        public byte[] Decrypt(byte[] i_source, byte[] i_localPrivacyPassword, int i_engineBoots, int i_engineTime, byte[] i_salt)
        {
            if (i_source == null)
            {
                throw new System.ArgumentNullException();
            }

            if (i_localPrivacyPassword == null)
            {
                throw new System.ArgumentNullException();
            }

            if (i_localPrivacyPassword.Length < REQUIRED_LOCALPRIVACYPASSWORD_LENGTH)
            {
                throw new System.ArgumentException();
            }

            if (i_salt == null)
            {
                throw new System.ArgumentNullException();
            }

            if (SALT_LENGTH != i_salt.Length)
            {
                throw new System.ArgumentException();
            }

            byte[] secretKey = this.createSecretKey(i_localPrivacyPassword);
            // The same key and IV are rebuilt from the same inputs as in Encrypt, so engine boots,
            // engine time and salt must match those used to encrypt.
            byte[] initialVector = this.createInitialVector(i_engineBoots, i_engineTime, i_salt);

            return CfbAes128.Aes128CfbDecrypt(i_source, secretKey, initialVector);
        }

        /// <summary>
        /// Encrypt source with AES128CFB(Cipher Feedback Block).
        /// </summary>
        /// <param name="src">Source.</param>
        /// <param name="key">Secretkey</param>
        /// <param name="iv">Initial Vector.</param>
        /// <returns>Encrypted data</returns>
        private static byte[] Aes128CfbEncrypt(byte[] src, byte[] key, byte[] iv)
        {
            byte[] dst = new byte[src.Length];
            // vec is the feedback register: it starts as the IV and then holds the previous
            // ciphertext block.
            byte[] vec = new byte[iv.Length];

            Array.Copy(iv, vec, iv.Length);

            using (var aes = new AesCryptoServiceProvider())
            {
                aes.KeySize = key.Length * 8;
                aes.BlockSize = BLOCK_LENGTH * 8;
                // ECB on a single full block acts as the raw AES block function; vec is always 16
                // bytes, so each TransformFinalBlock call returns one 16-byte block and the zero
                // padding adds nothing.
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.Zeros;
                aes.Key = key;

                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    // The loop runs n + 1 times for n = src.Length / 16, the last pass covering
                    // the remainder: 20 bytes give a full pass of 16 and a final pass of 4, 32
                    // bytes give a final pass of 0 that writes nothing, and empty input returns an
                    // empty array.
                    for (int i = 0, n = src.Length / BLOCK_LENGTH; i <= n; i++)
                    {
                        byte[] buffer = encryptor.TransformFinalBlock(vec, 0, vec.Length);

                        int length = (i != n ? BLOCK_LENGTH : (src.Length % BLOCK_LENGTH));
                        for (int j = 0, x = i * BLOCK_LENGTH; j < length; j++, x++)
                        {
                            // Writing the ciphertext byte back into vec makes the next block's
                            // keystream the encryption of this ciphertext block.
                            vec[j] = (byte)(buffer[j] ^ src[x]);

                            dst[x] = vec[j];
                        }
                    }
                }

                return dst;
            }
        }

        /// <summary>
        /// Decrypt source with AES128CFB(Cipher Feedback Block).
        /// </summary>
        /// <param name="src">Source.</param>
        /// <param name="key">Secretkey</param>
        /// <param name="iv">Initial Vector.</param>
        /// <returns>Decrypted data</returns>
        private static byte[] Aes128CfbDecrypt(byte[] src, byte[] key, byte[] iv)
        {
            byte[] dst = new byte[src.Length];
            byte[] vec = new byte[iv.Length];

            // src_buff holds the previous ciphertext block, starting with the IV; vec here is only
            // scratch.
            byte[] src_buff = new byte[iv.Length];
            Array.Copy(iv, src_buff, iv.Length);

            using (var aes = new AesCryptoServiceProvider())
            {
                aes.KeySize = key.Length * 8;
                aes.BlockSize = BLOCK_LENGTH * 8;
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.Zeros;
                aes.Key = key;

                // CFB decryption also uses the forward AES transform, so an encryptor is created
                // here too.
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    for (int i = 0, n = src.Length / BLOCK_LENGTH; i <= n; i++)
                    {
                        byte[] buffer = encryptor.TransformFinalBlock(src_buff, 0, src_buff.Length);

                        int length = (i != n ? BLOCK_LENGTH : (src.Length % BLOCK_LENGTH));
                        for (int j = 0, x = i * BLOCK_LENGTH; j < length; j++, x++)
                        {
                            vec[j] = (byte)(buffer[j] ^ src[x]);

                            dst[x] = vec[j];
                        }

                        // Copying the ciphertext block, not the decrypted bytes, keeps the
                        // feedback identical to the encrypting side; on the final partial pass
                        // only its first bytes are replaced, and no later pass reads them.
                        Array.Copy(src, i * BLOCK_LENGTH, src_buff, 0, length);
                    }

                    return dst;
                }
            }
        }

        /// <summary>
        /// access to the value length of  salt defined by the class
        /// </summary>
        public int SaltLength
        {
            get { return SALT_LENGTH; }
        }


        private byte[] createSecretKey(byte[] i_localPrivacyPassword)
        {
            byte[] key = new byte[KEY_LENGTH];

            for (int i = 0; i < KEY_LENGTH; i++)
            {
                // Encrypt and Decrypt have already checked the password is at least 16 bytes, so
                // this indexing cannot run past its end.
                key[i] = i_localPrivacyPassword[i];
            }

            return key;
        }

        private byte[] createInitialVector(int i_engineBoots, int i_engineTime, byte[] i_salt)
        {
            byte[] iv = new byte[IV_LENGTH];

            // HostToNetworkOrder followed by GetBytes yields big-endian bytes on any host: engine
            // boots of 1 becomes 00 00 00 01 in IV bytes 0 to 3.
            byte[] engineBoots = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(i_engineBoots));
            byte[] engineTime = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(i_engineTime));

            for (int i = 0; i < engineBoots.Length; i++)
            {
                iv[i] = engineBoots[i];
            }

            for (int i = 0; i < engineTime.Length; i++)
            {
                iv[i + engineBoots.Length] = engineTime[i];
            }

            // Engine time has filled bytes 4 to 7, and the 8-byte salt fills bytes 8 to 15,
            // completing the IV exactly.
            for (int i = 0; i < i_salt.Length; i++)
            {
                iv[i + engineBoots.Length + engineTime.Length] = i_salt[i];
            }

            return iv;
        }
    }
}
