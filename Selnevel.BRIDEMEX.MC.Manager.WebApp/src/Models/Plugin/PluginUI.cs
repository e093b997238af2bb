using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Plugin
{
    /// <summary>
    /// Row shape sent to the browser for the plugin table; property names on the wire are the
    /// JsonProperty values.
    /// </summary>
    public class PluginUI
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("uninstallable")]
        public bool UnInstallable { get; set; }

        [JsonProperty("configurable")]
        public bool Configurable { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }
        
    }
}
