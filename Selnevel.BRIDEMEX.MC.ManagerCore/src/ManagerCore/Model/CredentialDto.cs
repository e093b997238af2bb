/*
 * JSON shape of a credential entry carrying a Title where Credential has a resource and key pair.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Model
{
    public class CredentialDto
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "component")]
        public string Component { get; set; }

        [JsonProperty(PropertyName = "order")]
        public string Order { get; set; }

        [JsonProperty(PropertyName = "accessPrivileges")]
        public string[] AccessPrivileges { get; set; }
    }
}
