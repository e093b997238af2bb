using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential
{
    public class SnmpV1CredentialDto
    {
        /// <summary>
        /// The JSON key carries a leading underscore, like every secret value.
        /// </summary>
        [JsonProperty(PropertyName = "_community")]
        public string Community { get; set; }

        public const string ProtocolName = "snmpv1";
    }
}
