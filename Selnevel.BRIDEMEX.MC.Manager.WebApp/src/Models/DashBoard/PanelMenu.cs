/*
 * Carries the name, resource and key of one dashboard panel menu entry, serialized by Json.NET
 * under the lowercase names "name", "resource" and "key".
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Dashboard
{
    public class PanelMenu
    {
        public PanelMenu(string name, string resource, string key)
        {
            this.Name = name;
            this.Resource = resource;
            this.Key = key;
        }

        /// <summary>
        /// Leaves all three strings null.
        /// </summary>
        public PanelMenu()
        {
            //do nothing
        }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "resource")]
        public string Resource { get; set; }

        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }
    }
}
