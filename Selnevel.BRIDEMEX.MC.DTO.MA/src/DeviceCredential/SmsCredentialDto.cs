using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential
{
    public class SmsCredentialDto
    {
        [JsonProperty(PropertyName = "_password")]
        public string Password { get; set; }

        public const string ProtocolName = "sms";
    }
}
