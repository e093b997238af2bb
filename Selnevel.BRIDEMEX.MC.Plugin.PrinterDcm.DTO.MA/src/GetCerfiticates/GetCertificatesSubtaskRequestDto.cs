/*
 * Requests certificates for a device platform, with OWNERCLASS naming the GetCertificates owner.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.GetCerfiticates
{
    public class GetCertificatesSubtaskRequestDto
    {
        public const string OWNERCLASS = "GetCertificates";

        [JsonProperty(PropertyName = "devicePlatform")]
        public  DevicePlatform DevicePlatform { get; set; }
    }
}
