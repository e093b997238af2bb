using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Commons.Packages
{
    /// <summary>
    /// A package's manifest: the JSON file kept in the plugin folder once it is installed, and
    /// the root JSON entry of its zip before.
    /// </summary>
    public class Package
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("configurable")]
        public bool Configurable { get; set; }

        [JsonProperty("uninstallable")]
        public bool Uninstallable { get; set; }

        /// <summary>
        /// Files the package installs, relative to the application folder.
        /// </summary>
        [JsonProperty("files")]
        public ICollection<string> Files { get; set; } = new List<string>();

        /// <summary>
        /// Display names by language ("en", "ja", ...).
        /// </summary>
        [JsonProperty("displayName")]
        public IDictionary<string, string> DisplayName { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// The display name for lang ("ja-JP" tries "ja-JP", "ja", then "en"); Name when none is given.
        /// </summary>
        public string GetL10nName(string lang)
        {
            var langs = new List<string>();
            if (!string.IsNullOrEmpty(lang))
            {
                langs.Add(lang);
                langs.Add(lang.Split('-')[0]);
            }
            langs.Add("en");
            foreach (var l in langs)
            {
                if (DisplayName != null && DisplayName.TryGetValue(l, out var name) && !string.IsNullOrEmpty(name))
                {
                    return name;
                }
            }
            return Name;
        }
    }
}
