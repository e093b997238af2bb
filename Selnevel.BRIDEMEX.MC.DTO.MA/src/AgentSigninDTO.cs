using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.DTO.MA
{
    /// <summary>
    /// A web UI sign-in the Agent passes on to the Manager to validate; Client is the address of
    /// the browser that signed in.
    /// </summary>
    public class AgentSigninDTO
    {
        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; }

        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }

        [JsonProperty(PropertyName = "client")]
        public string Client { get; set; }
    }
}
