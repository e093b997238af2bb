using System;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.DTO.MA
{
    /// <summary>
    /// A device credential: AuthData is the JSON of the protocol's credential DTO (namespace
    /// DeviceCredential), e.g. SnmpV1CredentialDto for protocol "snmpv1".
    /// </summary>
    public class DeviceAuthInfoDto
    {
        [JsonProperty(PropertyName = "deviceId")]
        public Guid DeviceId { get; set; }

        [JsonProperty(PropertyName = "protocol")]
        public string Protocol { get; set; }

        [JsonProperty(PropertyName = "privilege")]
        public AccessPrivilege Privilege { get; set; }

        [JsonProperty(PropertyName = "authData")]
        public string AuthData { get; set; }

        /// <summary>
        /// ReadOnly reads the device; ReadWrite also sets, reboots and administers it.
        /// </summary>
        public enum AccessPrivilege
        {
            ReadOnly = 0,
            ReadWrite = 1,
        }
    }
}
