/*
 * Describes a certificate distribution task as JSON: identifiers of the certificates and keys to
 * add or delete, their raw byte contents, and whether linked devices take part. The three
 * owner-class constants name the add, remove and add-keys operations.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DistributeCertificates
{
    public class DistributeCertificatesTaskDto
    {
        public const string OWNERCLASS_ADD = "AddCertificates";
        public const string OWNERCLASS_REMOVE = "RemoveCertificates";
        public const string OWNERCLASS_ADDKEYS = "AddCertKeys";

        [JsonProperty(PropertyName = "useLinkedDevices")]
        public bool UseLinkedDevices { get; set; }

        [JsonProperty(PropertyName = "addIds")]
        public IEnumerable<string> AddIds { get; set; }

        [JsonProperty(PropertyName = "delIds")]
        public IEnumerable<string> DelIds { get; set; }

        [JsonProperty(PropertyName = "delKeyIds")]
        public IEnumerable<string> DelKeyIds { get; set; }

        [JsonProperty(PropertyName = "addKeyIds")]
        public IEnumerable<string> AddKeyIds { get; set; }

        /// <summary>
        /// The byte payloads are kept apart from the identifier lists, and this class does not
        /// check that their counts match.
        /// </summary>
        [JsonProperty(PropertyName = "adds")]
        public IEnumerable<byte[]> Adds { get; set; }

        [JsonProperty(PropertyName = "dels")]
        public IEnumerable<byte[]> Dels { get; set; }

        [JsonProperty(PropertyName = "delKeys")]
        public IEnumerable<byte[]> DelKeys { get; set; }

        [JsonProperty(PropertyName = "addKeys")]
        public IEnumerable<byte[]> AddKeys { get; set; }
    }
}
