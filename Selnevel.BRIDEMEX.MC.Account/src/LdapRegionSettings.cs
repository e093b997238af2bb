using System;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Account {
    /// <summary>
    /// Per-region group configurations.
    /// </summary>
    public class LdapRegionGroups
    {
        /// <summary>
        /// Region ID.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public Guid RegionId { get; set; }

        /// <summary>
        /// Groups.
        /// </summary>
        [JsonProperty(PropertyName = "groups")]
        public String[] Groups { get; set; }
    }

    /// <summary>
    /// Region based mapping of the roles.
    /// </summary>
    public class LdapRegionSettings
    {
        /// <summary>
        /// True if using region based role mapping.
        /// </summary>
        [JsonProperty(PropertyName = "useRegion")]
        public bool UseRegion { get; set; }

        /// <summary>
        /// Per-region settings.
        /// </summary>
        [JsonProperty(PropertyName = "regions")]
        public LdapRegionGroups[] Regions { get; set; } = new LdapRegionGroups[0];
    }
}
