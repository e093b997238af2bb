/*
 * MD5 suite for Digest: 16-byte digests and localized keys, with HMAC-MD5 output truncated to 12
 * bytes by HmacDigest; each HMAC object is created fresh with the key it is given.
 */
using System.Security.Cryptography;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Security.Digest
{
    public class Md5 : Digest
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
                return 16;
            }
        }
        protected override HashAlgorithm CreateAlgorithm()
        {
            return MD5.Create();
        }

        protected override HMAC CreateHMAC(byte[] key)
        {
            return new HMACMD5(key);
        }
    }
}
