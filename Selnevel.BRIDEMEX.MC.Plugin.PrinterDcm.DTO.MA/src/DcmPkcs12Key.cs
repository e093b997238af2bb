/*
 * Wraps a PKCS#12 key as certificate bytes, a name, a usage value and Export, which is passed as
 * the password whenever the bytes are imported. Pack and the byte-array constructor round-trip the
 * key through CryptUtils.So. Two keys match when name and usage agree and their imported
 * certificates share thumbprint, serial number and subject. GetKeyId turns those same parts into
 * one colon-separated string.
 */
using CryptUtils = Selnevel.BRIDEMEX.MC.Commons.CryptUtils;
using Newtonsoft.Json;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA
{
    public class DcmPkcs12Key
    {
        public DcmPkcs12Key()
        {
        }

        /// <summary>
        /// Copies the four serialized fields from the instance CryptUtils.So.UnPack returns, so a
        /// buffer produced by Pack can be read back into a new key.
        /// </summary>
        public DcmPkcs12Key(byte[] pack)
        {
            var key = CryptUtils.So.UnPack<DcmPkcs12Key>(pack);
            this.X509 = key.X509;
            this.Name = key.Name;
            this.Usage = key.Usage;
            this.Export = key.Export;
        }

        public byte[] Pack() => CryptUtils.So.Pack(this);

        [JsonProperty(PropertyName = "x509")]
        public byte[] X509 { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "usage")]
        public uint Usage { get; set; }

        [JsonProperty(PropertyName = "export")]
        public string Export { get; set; }

        public bool IsSameKey(DcmPkcs12Key p12)
            => p12.Name == Name && p12.Usage == Usage && IsSameX509(p12);

        /// <summary>
        /// Imports both certificates, each with its own Export password, and compares thumbprint,
        /// serial number and subject. Any import failure, such as a wrong password, null bytes or
        /// malformed data, yields false instead of an exception.
        /// </summary>
        private bool IsSameX509(DcmPkcs12Key p12)
        {
            try
            {
                var certificateA = new X509Certificate2();
                certificateA.Import(X509, Export, X509KeyStorageFlags.Exportable);

                var certificateB = new X509Certificate2();
                certificateB.Import(p12.X509, p12.Export, X509KeyStorageFlags.Exportable);

                return
                    certificateA.Thumbprint == certificateB.Thumbprint &&
                    certificateA.SerialNumber == certificateB.SerialNumber &&
                    certificateA.Subject == certificateB.Subject;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike IsSameX509, this does not catch import failures, so a bad password or malformed
        /// bytes throw to the caller.
        /// </summary>
        public string GetKeyId()
        {
            var certificate = new X509Certificate2();
            certificate.Import(X509, Export, X509KeyStorageFlags.Exportable);
            return GetKeyId(certificate, Name, Usage);
        }

        public const char SPLIT_CHAR = ':';

        /// <summary>
        /// Serial number and thumbprint come from X509Certificate2 as hex strings, and the name is
        /// UTF-8 encoded into uppercase hex, so SPLIT_CHAR never appears inside a part. Usage is
        /// written as eight lowercase hex digits. Example: name "ab" with usage 5 gives
        /// serial:thumbprint:6162:00000005. A null name makes Encoding.GetBytes throw
        /// ArgumentNullException.
        /// </summary>
        public static string GetKeyId(X509Certificate2 x509, string name, uint usage)
        {
            var nameHex = Encoding.UTF8
                .GetBytes(name)
                .Aggregate(new StringBuilder(), (sb, b) => sb.Append(b.ToString("X2")))
                .ToString();
            return $"{x509.SerialNumber}{SPLIT_CHAR}{x509.Thumbprint}{SPLIT_CHAR}{nameHex}{SPLIT_CHAR}{usage:x8}";
        }
    }
}
