/*
 * Carries a license's name and file as JSON keys "name" and "file".
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Help
{
    public class LicenseDTO
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "file")]
        public string File { get; set; }
    }
}
