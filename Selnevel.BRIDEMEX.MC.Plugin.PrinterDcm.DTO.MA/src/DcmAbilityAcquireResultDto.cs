/*
 * Carries the result of a device capability query as JSON: overall support, a version, the device
 * platform, security policy and certificate support flags, and a specification id.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA
{
    public class DcmAbilityAcquireResultDto
    {
        public const string HookerName = "DcmAbilityAcquire";
        
        [JsonProperty("support")]
        public bool Support { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// StringEnumConverter on Type and SecurityPolicySupport reads and writes these enums by
        /// member name rather than by number.
        /// </summary>
        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public DevicePlatform Type { get; set;}

        [JsonProperty("spsupport")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SpSupport SecurityPolicySupport { get; set; }

        [JsonProperty("certsupport")]
        public bool CertificateSupport { get; set; }

        [JsonProperty("specificationId")]
        public string SpecificationId { get; set; }
    }
}
