/*
 * Defines the JSON payload for a distribution request. It names the device platform and lists the
 * certificates and keys to add and delete as raw byte arrays, with the wire names fixed by
 * JsonProperty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Certificates
{
    public class CertDistributeContent
    {
        [JsonProperty(PropertyName = "deviceplatform")]
        public DevicePlatform DevicePlatform { get; set; }

        [JsonProperty(PropertyName = "adds")]
        public IEnumerable<byte[]> Adds { get; set; }
        [JsonProperty(PropertyName = "dels")]
        public IEnumerable<byte[]> Dels { get; set; }

        [JsonProperty(PropertyName = "addKeys")]
        public IEnumerable<byte[]> AddKeys { get; set; }
        [JsonProperty(PropertyName = "delKeys")]
        public IEnumerable<byte[]>  DelKeys { get; set; }
    }
}
