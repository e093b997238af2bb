/*
 * Carries wls credentials for JSON exchange: Newtonsoft maps each property to a fixed key, and the
 * auth type is written as its member name rather than its number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential
{
    public class WlsCredentialDto
    {
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(PropertyName = "authType")]
        public WlsAuthType AuthType { get; set; }

        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; }

        /// <summary>
        /// Serialized under the underscored key "_password", not "password".
        /// </summary>
        [JsonProperty(PropertyName = "_password")]
        public string Password { get; set; }

        [JsonProperty(PropertyName = "domain")]
        public string Domain { get; set; }

        /// <summary>
        /// A const is static, so ProtocolName stays out of the serialized JSON.
        /// </summary>
        public const string ProtocolName = "wls";

        /// <summary>
        /// Values run downward from Unknown, and JSON carries only the names.
        /// </summary>
        public enum WlsAuthType
        {
            Unknown = 6,
            NTLM = 5,
            Basic2 = 4,
            Basic = 3,
            SDL2 = 2,
            SDL = 1,
            DeptID = 0,
        }
    }
}
