using Newtonsoft.Json;

using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Certificates
{
    /// <summary>
    /// Backup request of a device's certificates and keys: the platform decides how the DCM file is read.
    /// </summary>
    public class CertBackupContent
    {
        [JsonProperty(PropertyName = "deviceplatform")]
        public DevicePlatform DevicePlatform { get; set; }
    }
}
