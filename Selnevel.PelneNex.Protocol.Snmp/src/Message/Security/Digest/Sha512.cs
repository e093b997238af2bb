/*
 * SHA-512 suite for Digest: 64-byte digests and localized keys, with HMAC-SHA512 output truncated
 * to 48 bytes by HmacDigest; each HMAC object is created fresh with the key it is given.
 */
using System.Security.Cryptography;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Security.Digest
{
    public class Sha512 : Digest
    {
        protected override int _HmacDigestSize
        {
            get
            {
                return 48;
            }
        }

        protected override int _DigestSize
        {
            get
            {
                return 64;
            }
        }

        protected override HashAlgorithm CreateAlgorithm()
        {
            return SHA512.Create();
        }

        protected override HMAC CreateHMAC(byte[] key)
        {
            return new HMACSHA512(key);
        }
    }
}
