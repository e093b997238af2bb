# region using

using System;
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.ManagerCore.Model;
using Newtonsoft.Json;

# endregion

namespace Selnevel.BRIDEMEX.MC.Dashboard.DeviceMapPanel
{
    /// <summary>
    /// Class RegionNameNId.
    /// </summary>
    public class RegionNameNId
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the region identifier.
        /// </summary>
        /// <value>The region identifier.</value>
        [JsonProperty(PropertyName = "regionId")]
        public Guid RegionId { get; set; }
    }

    /// <summary>
    /// Class DeviceMapPanelData.
    /// </summary>
    public class DeviceMapPanelData
    {
        /// <summary>
        /// Gets or sets the regions.
        /// </summary>
        /// <value>The regions.</value>
        [JsonProperty(PropertyName = "regions")]
        public IEnumerable<RegionNameNId> Regions { get; set; }

        /// <summary>
        /// Gets or sets the maps.
        /// </summary>
        /// <value>The maps.</value>
        [JsonProperty(PropertyName = "maps")]
        public IEnumerable<Map> Maps { get; set; }
    }
}
