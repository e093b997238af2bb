/*
 * Describes one menu entry for JSON reading and writing. Newtonsoft.Json maps the lowercase keys
 * name, order, roles, resource, key, icon and hide onto these properties. The class holds no logic
 * of its own.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Menu
{
    public class MainMenu
    {
        [JsonProperty(PropertyName = "name")]
        public string Name
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "order")]
        public int Order
        {
            get;
            set;
        }

        /// <summary>
        /// Stays null when the JSON has no "roles" key, so readers of Roles must allow for null as
        /// well as an empty array.
        /// </summary>
        [JsonProperty(PropertyName = "roles")]
        public string[] Roles
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "resource")]
        public string Resource
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "key")]
        public string Key
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "icon")]
        public string Icon
        {
            get;
            set;
        }

        /// <summary>
        /// A missing "hide" key leaves the default false, so an entry is shown unless the JSON says
        /// otherwise.
        /// </summary>
        [JsonProperty(PropertyName = "hide")]
        public bool Hide
        {
            get;
            set;
        }
    }
}
