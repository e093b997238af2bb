/*
 * JSON shape of a credential entry: a name, a resource and key for its text, a component, an order
 * and a list of access privilege names.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Model
{
    public class Credential
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// The JSON name resourcekey maps to Key.
        /// </summary>
        [JsonProperty(PropertyName = "resourcekey")]
        public string Key { get; set; }

        [JsonProperty(PropertyName = "resource")]
        public string Resource { get; set; }

        [JsonProperty(PropertyName = "component")]
        public string Component { get; set; }

        /// <summary>
        /// Order is kept as a string, not a number.
        /// </summary>
        [JsonProperty(PropertyName = "order")]
        public string Order { get; set; }

        [JsonProperty(PropertyName = "accessPrivileges")]
        public string[] AccessPrivileges { get; set; }
    }
}
