using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Certificates
{
    /// <summary>
    /// A device's certificates (DER) and packed keys, with the decrypted DCM XML they came from.
    /// </summary>
    public class CertBackupResult
    {
        public IEnumerable<byte[]> Certs { get; set; }
        public IEnumerable<byte[]> Keys { get; set; }
        public string DcmXmlPath { get; set; }
    }
}
