/*
 * A Json.NET data holder describing a dashboard entry, with lower-case JSON property names.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.DashBoard
{
    public class DashBoard
    {
        /// <summary>
        /// Sets only Name, Resource and Key, so DataClassNamePrefix, Function and Role stay null
        /// until assigned.
        /// </summary>
        public DashBoard(string name, string resource, string key)
        {
            Name = name;
            Resource = resource;
            Key = key;
        }

        /// <summary>
        /// Leaves every property null, for creation followed by property assignment.
        /// </summary>
        public DashBoard()
        {
        }

        [JsonProperty(PropertyName = "name")] public string Name { get; set; }

        [JsonProperty(PropertyName = "resource")]
        public string Resource { get; set; }

        [JsonProperty(PropertyName = "key")] public string Key { get; set; }

        [JsonProperty(PropertyName = "dataClassNamePrefix")]
        public string DataClassNamePrefix { get; set; }

        [JsonProperty(PropertyName = "function")]
        public string Function { get; set; }

        [JsonProperty(PropertyName = "role")] public string Role { get; set; }
    }
}
