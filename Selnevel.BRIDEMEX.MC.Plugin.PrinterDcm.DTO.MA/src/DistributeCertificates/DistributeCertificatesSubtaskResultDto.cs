/*
 * Summarizes the certificates and keys handled by a distribution subtask. CertBasicInfo keeps only
 * a certificate's subject, and KeyBasicInfo adds a key name and a usage value. Each type's
 * FromBytes parses raw bytes and returns null instead of throwing when parsing fails.
 * DistributeCertificatesSubtaskResultDto groups these summaries into added and deleted
 * certificates and keys.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DistributeCertificates
{
    public class CertBasicInfo
    {
        [JsonProperty(PropertyName = "subject")]
        public string Subject { get; set; }

        /// <summary>
        /// Imports the bytes into an X509Certificate2 and keeps only its subject; any exception
        /// during import, including one caused by null or malformed bytes, makes the method return
        /// null.
        /// </summary>
        public static CertBasicInfo FromBytes(byte[] raw)
        {
            var crt = new X509Certificate2();
            try
            {
                crt.Import(raw);
                return new CertBasicInfo { Subject = crt.Subject };
            }
            catch
            {
                return null;
            }
        }
    }

    public class KeyBasicInfo : CertBasicInfo
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "usage")]
        public uint Usage { get; set; }

        /// <summary>
        /// Hides the base FromBytes. It parses the bytes as a DcmPkcs12Key, then imports that key's
        /// X509 bytes with key.Export as the password, marked exportable. It returns the key's name
        /// and usage with the certificate subject; any exception at any step makes it return null.
        /// </summary>
        public static new KeyBasicInfo FromBytes(byte[] raw)
        {
            try
            {
                var key = new DcmPkcs12Key(raw);
                var crt = new X509Certificate2();
                crt.Import(key.X509, key.Export, X509KeyStorageFlags.Exportable);
                return new KeyBasicInfo
                {
                    Name = key.Name,
                    Usage = key.Usage,
                    Subject = crt.Subject
                };
            }
            catch
            {
                return null;
            }
        }
    }

    public class DistributeCertificatesSubtaskResultDto
    {
        [JsonProperty(PropertyName = "adds")]
        public IEnumerable<CertBasicInfo> Adds { get; set; }

        [JsonProperty(PropertyName = "dels")]
        public IEnumerable<CertBasicInfo> Dels { get; set; }

        [JsonProperty(PropertyName = "addKeys")]
        public IEnumerable<KeyBasicInfo> AddKeys { get; set; }

        [JsonProperty(PropertyName = "delKeys")]
        public IEnumerable<KeyBasicInfo> DelKeys { get; set; }
    }
}
