/*
 * SHA-384 suite for Digest: 48-byte digests and localized keys, with HMAC-SHA384 output truncated
 * to 32 bytes by HmacDigest; each HMAC object is created fresh with the key it is given.
 */
using System.Security.Cryptography;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Security.Digest
{
    public class Sha384 : Digest
    {
        protected override int _HmacDigestSize
        {
            get
            {
                return 32;
            }
        }
        protected override int _DigestSize
        {
            get
            {
                return 48;
            }
        }
        protected override HashAlgorithm CreateAlgorithm()
        {
            return SHA384.Create();
        }

        protected override HMAC CreateHMAC(byte[] key)
        {
            return new HMACSHA384(key);
        }
    }
}
