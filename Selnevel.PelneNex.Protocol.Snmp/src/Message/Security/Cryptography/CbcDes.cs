/*
 * Encrypts and decrypts byte payloads with DES in CBC mode and zero padding, taking the key and IV
 * from a localized privacy key of at least 16 bytes and an 8-byte salt. CreateSalt draws salts
 * from one counter shared by every instance in the process: the first call seeds it randomly, and
 * later calls increment it under a lock. Encrypt and Decrypt run the same argument checks and the
 * same key and IV derivation, so decryption only recovers the plaintext when given the salt that
 * was used to encrypt.
 */
using System;
using System.Security.Cryptography;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Security.Cryptography
{
    public class CbcDes : ICryptography
    {
        /// <summary>
        /// Bytes 0..7 of the privacy key become the DES key and bytes 8..15 feed the IV, so shorter
        /// keys are rejected before indexing; bytes past 16 are ignored.
        /// </summary>
        private const int REQUIRED_LOCALPRIVACYPASSWORD_LENGTH  = 16;
        private const int PREIVOFFSET_IN_LOCALPRIVACYPASSWORD   = 8;

        private const int SALT_LENGTH = 8;
        private const int KEY_LENGTH  = 8;
        private const int IV_LENGTH   = 8;

        private static readonly object  sync   = new object();
        /// <summary>
        /// Static, so all instances share one counter; zero marks the unseeded state and triggers
        /// random seeding in CreateSalt.
        /// </summary>
        private static          uint    m_salt = 0;

        /// <summary>
        /// The returned 8 bytes hold zeros at offsets 0..3 and the counter at offsets 4..7, in the
        /// byte order BitConverter uses on this platform.
        /// </summary>
        public byte[] CreateSalt()
        {
            byte[] resultArray = new byte[SALT_LENGTH];
            
            lock (sync)
            {
                // If the random seed itself comes out as 0, m_salt stays 0 and the next call seeds
                // again.
                if (m_salt == 0)    // As for initial stage 
                {
                    byte[] initialSalt = new byte[sizeof(UInt32)];
                    using (var rand = RandomNumberGenerator.Create())
                    {
                        rand.GetBytes(initialSalt);
                    }
                    m_salt = BitConverter.ToUInt32(initialSalt, 0);

                    Buffer.BlockCopy(initialSalt, 0, resultArray, resultArray.Length - initialSalt.Length, initialSalt.Length);
                }
                else
                {
                    // Wrapping to 1 skips 0, so the counter never falls back into the unseeded
                    // state: 0xFFFFFFFF is followed by 1.
                    if (m_salt == UInt32.MaxValue)
                    {
                        m_salt = 1;
                    }
                    else
                    {
                        ++m_salt;
                    }
                    byte[] buf = BitConverter.GetBytes(m_salt);
                    Buffer.BlockCopy(buf, 0, resultArray, resultArray.Length - buf.Length, buf.Length);
                }
            }

            return resultArray;
        }
        
        public byte[]   Encrypt(byte[]  i_source
                              , byte[]  i_localPrivacyPassword  // key
                              , int     i_engineBoots
                              , int     i_engineTime
                              , byte[]  i_salt)              // initial vector
        {
            if (null == i_source)
            {
                throw new ArgumentNullException();
            }
            if (null == i_localPrivacyPassword)
            {
                throw new ArgumentNullException();
            }
            if (i_localPrivacyPassword.Length < REQUIRED_LOCALPRIVACYPASSWORD_LENGTH)
            {              // at least 16bytes
                throw new ArgumentException();
            }
            if (null == i_salt)
            {
                throw new ArgumentNullException();
            }
            if (SALT_LENGTH != i_salt.Length)
            {
                throw new ArgumentException();
            }

            using (DES csp = DES.Create()) 
            {
                csp.Mode       = CipherMode.CBC;
                // Zero padding grows the output to a multiple of 8, so a 13-byte source encrypts
                // to 16 bytes, and decryption keeps those trailing zeros, so the plaintext must
                // carry its own length.
                csp.Padding    = PaddingMode.Zeros;
                csp.Key        = this.createSecretKey(i_localPrivacyPassword);
                csp.IV         = this.createInitialVector(i_localPrivacyPassword, i_salt);

                using (var transform = csp.CreateEncryptor())
                {
                    return transform.TransformFinalBlock(i_source, 0, i_source.Length);
                }
            }
        }

        public byte[]   Decrypt(byte[]  i_source
                              , byte[]  i_localPrivacyPassword
                              , int     i_engineBoots
                              , int     i_engineTime
                              , byte[]  i_salt)
        {
            if (null == i_source)
            {
                throw new ArgumentNullException();
            }
            if (null == i_localPrivacyPassword)
            {
                throw new ArgumentNullException();
            }
            if (i_localPrivacyPassword.Length < REQUIRED_LOCALPRIVACYPASSWORD_LENGTH)
            {              // at least 16bytes
                throw new ArgumentException();
            }
            if (null == i_salt)
            {
                throw new ArgumentNullException();
            }
            if (SALT_LENGTH != i_salt.Length)
            {
                throw new ArgumentException();
            }

            using (DES csp = DES.Create()) 
            {
                csp.Mode       = CipherMode.CBC;
                csp.Padding    = PaddingMode.Zeros;
                csp.Key        = this.createSecretKey(i_localPrivacyPassword);
                csp.IV         = this.createInitialVector(i_localPrivacyPassword, i_salt);

                using (var transform = csp.CreateDecryptor())
                {
                    return transform.TransformFinalBlock(i_source, 0, i_source.Length);
                }
            }
        }

        /// <summary>
        /// Equals the length CreateSalt returns and the length Encrypt and Decrypt demand of
        /// i_salt.
        /// </summary>
        public int SaltLength
        {
            get
            {
                return SALT_LENGTH;
            }
        }

        /// <summary>
        /// Takes bytes 0..7 of the privacy key unchanged.
        /// </summary>
        private byte[] createSecretKey(byte[] i_localPrivacyPassword)
        {
            byte[] secretKey = new byte[KEY_LENGTH];
            for (int i = 0; i < KEY_LENGTH; i++)
            {
                secretKey[i] = i_localPrivacyPassword[i];
            }
            return secretKey;
        }

        private byte[] createInitialVector(byte[] i_localPrivacyPassword, byte[] i_salt)
        {
            byte[] initialVector = new byte[IV_LENGTH];
            for (int i = 0; i < IV_LENGTH; i++)
            {
                // Example: privacy key byte 8 of 0x12 and salt byte 0 of 0x34 give IV byte 0 of
                // 0x26.
                initialVector[i] = (byte)(i_localPrivacyPassword[i + PREIVOFFSET_IN_LOCALPRIVACYPASSWORD] ^ i_salt[i]);
            }
            return initialVector;
        }
    }
}
