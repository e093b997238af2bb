using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential
{
    public class DeptIdCredentialDto
    {
        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; }

        [JsonProperty(PropertyName = "_password")]
        public string Password { get; set; }

        public const string ProtocolName = "deptid";
    }
}
