/*
 * SHA-1 suite for Digest: 20-byte digests and localized keys, with HMAC-SHA1 output truncated to
 * 12 bytes by HmacDigest; each HMAC object is created fresh with the key it is given.
 */
using System.Security.Cryptography;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Security.Digest
{
    public class Sha1 : Digest
    {
        protected override int _HmacDigestSize
        {
            get
            {
                return 12;
            }
        }
        protected override int _DigestSize
        {
            get
            {
                return 20;
            }
        }
        protected override HashAlgorithm CreateAlgorithm()
        {
            return SHA1.Create();
        }

        protected override HMAC CreateHMAC(byte[] key)
        {
            return new HMACSHA1(key);
        }
    }
}
