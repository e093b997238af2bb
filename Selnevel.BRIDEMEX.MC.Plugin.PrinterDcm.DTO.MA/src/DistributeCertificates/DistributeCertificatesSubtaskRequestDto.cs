/*
 * Asks a certificate-distribution subtask to add key entries, given by identifier, on a device of
 * the stated platform.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DistributeCertificates
{
    public class DistributeCertificatesSubtaskRequestDto
    {
        [JsonProperty(PropertyName = "devicePlatform")]
        public DevicePlatform DevicePlatform { get; set; }

        [JsonProperty(PropertyName = "addKeyIds")]
        public IEnumerable<string> AddKeyIds { get; set; }
    }
}
