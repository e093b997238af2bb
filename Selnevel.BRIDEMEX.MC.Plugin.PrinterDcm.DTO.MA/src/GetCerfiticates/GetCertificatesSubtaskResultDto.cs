/*
 * Returns certificates and keys as raw byte arrays together with counts. The counts are separate
 * properties and are not computed from the sequences, so they match only if the producer sets them
 * to match.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.GetCerfiticates
{
    public class GetCertificatesSubtaskResultDto
    {
        [JsonProperty(PropertyName = "certs")]
        public IEnumerable<byte[]> Certs { get; set; }

        [JsonProperty(PropertyName = "keys")]
        public IEnumerable<byte[]> Keys { get; set; }

        [JsonProperty(PropertyName = "certsCount")]
        public int CertsCount { get; set; }

        [JsonProperty(PropertyName = "keysCount")]
        public int KeysCount { get; set; }
    }
}
