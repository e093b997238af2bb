# region using

using Newtonsoft.Json;

# endregion

namespace Selnevel.BRIDEMEX.MC.Dashboard.DeviceMapPanel
{
    using System;

    /// <summary>
    /// Class DeviceMapPanelSettings.
    /// </summary>
    public class DeviceMapPanelSettings
    {
        /// <summary>
        /// Gets or sets the map identifier.
        /// </summary>
        /// <value>The map identifier.</value>
        [JsonProperty(PropertyName = "mapId")]
        public Guid MapId { get; set; }

        /// <summary>
        /// Gets or sets the zoom level.
        /// </summary>
        /// <value>The zoom level.</value>
        [JsonProperty(PropertyName = "zoon")]
        public int Zoom { get; set; }

        /// <summary>
        /// Gets or sets the map center.
        /// </summary>
        /// <value>The map center.</value>
        [JsonProperty(PropertyName = "center")]
        public int[] Center { get; set; }

        /// <summary>
        /// Gets or sets the map layers settings.
        /// </summary>
        /// <value>The map layers.</value>
        [JsonProperty(PropertyName = "layers")]
        public bool[] Layers { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is half.
        /// </summary>
        /// <value><c>true</c> if this instance is half; otherwise, <c>false</c>.</value>
        [JsonProperty(PropertyName = "isHalf")]
        public bool IsHalf { get; set; }
    }
}
