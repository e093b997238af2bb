using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential
{
    public class SnmpV3CredentialDto
    {
        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; }

        [JsonProperty(PropertyName = "context")]
        public string Context { get; set; }

        /// <summary>
        /// Algorithm names such as "SHA256"; null means no authentication.
        /// </summary>
        [JsonProperty(PropertyName = "authProtocol")]
        public string AuthProtocol { get; set; }

        [JsonProperty(PropertyName = "_authPassword")]
        public string AuthPassword { get; set; }

        /// <summary>
        /// Algorithm names such as "AES"; null means no privacy.
        /// </summary>
        [JsonProperty(PropertyName = "privProtocol")]
        public string PrivProtocol { get; set; }

        [JsonProperty(PropertyName = "_privPassword")]
        public string PrivPassword { get; set; }

        public const string ProtocolName = "snmpv3";
    }
}
