/*
 * Holds a user's region settings for JSON, pairing an enable flag with a RegionInfo of an
 * any-region flag and Region records.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    public class UserRegionDto
    {
        [JsonProperty(PropertyName = "isRegionEnable")]
        public bool IsRegionEnable { get; set; }

        [JsonProperty(PropertyName = "regionInfo")]
        public RegionInfo RegionInfo { get; set; }
    }

    public class RegionInfo
    {
        [JsonProperty(PropertyName = "isAnyRegion")]
        public bool IsAnyRegion { get; set; }

        /// <summary>
        /// Each Region supplies its own name, IPv4 addresses, ranges and FQDNs.
        /// </summary>
        [JsonProperty(PropertyName = "regions")]
        public ICollection<Region> Regions { get; set; }
    }
}
