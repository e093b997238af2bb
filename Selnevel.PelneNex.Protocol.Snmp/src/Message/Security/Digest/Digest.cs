/*
 * Base for the hash suites: subclasses supply the hash, the HMAC and two sizes, and this class
 * builds a truncated HMAC and a password-to-key localization on top of them. PasswordToKey hashes
 * 1,048,576 bytes of the password repeated end to end, then hashes digest, engine ID and digest
 * again. The result is a key of DigestSize bytes.
 */
using System.Security.Cryptography;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Security.Digest
{
    public abstract class Digest : IDigest
    {
        protected abstract HashAlgorithm    CreateAlgorithm();
        protected abstract HMAC             CreateHMAC(byte[]   key);

        protected virtual int IterationCount
        {
            get
            {
                return (1 << 20);   // 1048576
            }
        }

        protected abstract int _HmacDigestSize
        {
            get;
        }

        protected abstract int _DigestSize
        {
            get;
        }

        public int HmacDigestSize 
        {
            get
            {
                return this._HmacDigestSize;
            }
        }

        public int DigestSize
        {
            get
            {
                return this._DigestSize;
            }
        }

        /// <summary>
        /// Chunk size that PasswordToKey fills and hashes per loop; it is 64 for every subclass, so
        /// the loop runs 16384 times.
        /// </summary>
        public int BlockSize
        {
            get
            {
                return 64;
            }
        }

        /// <summary>
        /// Returns the first HmacDigestSize bytes of the HMAC over the whole input; with Sha256 the
        /// 32-byte HMAC is cut to 24 bytes.
        /// </summary>
        public byte[]   HmacDigest(byte[]        i_key
                                 , byte[]        i_destination) 
        {
            using (var hmac = this.CreateHMAC(i_key))
            {
                hmac.TransformFinalBlock(i_destination, 0, i_destination.Length);

                var result = new byte[this.HmacDigestSize];
                for (int i = 0; i < this.HmacDigestSize; i++)
                {
                    result[i] = hmac.Hash[i];
                }

                return result;
            }
        }

        public byte[]   PasswordToKey(byte[]       i_password
                                    , byte[]       i_engineId) 
        {
            byte[] digest;

            // An empty password makes the modulo below throw DivideByZeroException.
            int passwordLength = i_password.Length;        // for normalization-0
            int engineIdLength = i_engineId.Length;         // for normalization-0

            byte[] password;

            // Holds the 64-byte chunk first, then digest, engine ID and digest; engine IDs up to
            // 32 bytes fit.
            byte[] text = new byte[this.DigestSize * 2 + 32];  // array for normalization-2
            
            int i        = 0;
            byte[] tbuf = new byte[this.BlockSize];
            using (var alg = this.CreateAlgorithm())
            {
                alg.Initialize();
                for (int count = 0; count < this.IterationCount; count += this.BlockSize)    // normalization-1, IterationCount 
                {          
                    // password aliases text, so the loop fills the first 64 bytes of text.
                    password = text;
                    for (int j = 0; j < this.BlockSize; j++)                                    // Temporary block
                    {
                        // i runs on across chunks, so the password cycles without restarting: with
                        // a 6-byte password the second chunk starts at password byte 64 % 6 = 4.
                        password[j] = i_password[i++ % passwordLength];
                    }

                    alg.TransformBlock(text, 0, this.BlockSize, tbuf, 0);
                }

                alg.TransformFinalBlock(text, 0, 0);
                digest = (byte[])alg.Hash.Clone();

                for (int j = 0; j < this.DigestSize; j++)
                {
                    text[j] = digest[j];
                }
                for (int j = 0; j < engineIdLength; j++)                                    // localizationA
                {
                    text[this.DigestSize + j] = i_engineId[j];
                }
                for (int j = 0; j < this.DigestSize; j++)                               // localizationB
                {
                    text[this.DigestSize + engineIdLength + j] = digest[j];
                }

                alg.Initialize();
                // Example with MD5 and a 12-byte engine ID: digest at 0..15, engine ID at 16..27,
                // digest at 28..43, and 44 bytes hashed.
                alg.ComputeHash(text, 0, this.DigestSize * 2 + engineIdLength);    // localle key generation

                return (byte[])alg.Hash.Clone();
            }
        }
    }
}
