# region using

using System;
using Newtonsoft.Json;

# endregion

namespace Selnevel.BRIDEMEX.MC.Dashboard.DeviceCountByRegionPanel
{
    /// <summary>
    /// Class CountByRegion.
    /// </summary>
    public class CountByRegion
    {
        /// <summary>
        /// Gets or sets the region identifier.
        /// </summary>
        /// <value>The region identifier.</value>
        [JsonProperty(PropertyName = "regionId")]
        public Guid RegionId { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the count.
        /// </summary>
        /// <value>The count.</value>
        [JsonProperty(PropertyName = "count")]
        public int Count { get; set; }
    }
}
