/*
 * SHA-256 suite for Digest: 32-byte digests and localized keys, with HMAC-SHA256 output truncated
 * to 24 bytes by HmacDigest; each HMAC object is created fresh with the key it is given.
 */
using System.Security.Cryptography;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Security.Digest
{
    public class Sha256 : Digest
    {
        protected override int _HmacDigestSize
        {
            get
            {
                return 24;
            }
        }
        protected override int _DigestSize
        {
            get
            {
                return 32;
            }
        }
        protected override HashAlgorithm CreateAlgorithm()
        {
            return SHA256.Create();
        }

        protected override HMAC CreateHMAC(byte[] key)
        {
            return new HMACSHA256(key);
        }
    }
}
