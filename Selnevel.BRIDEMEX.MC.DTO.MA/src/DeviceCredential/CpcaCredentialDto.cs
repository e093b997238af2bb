using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential
{
    public class CpcaCredentialDto
    {
        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; }

        [JsonProperty(PropertyName = "_password")]
        public string Password { get; set; }
    }
}
