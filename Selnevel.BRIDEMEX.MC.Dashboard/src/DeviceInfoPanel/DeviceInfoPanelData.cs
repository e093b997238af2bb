using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Dashboard.DeviceInfoPanel
{
    /// <summary>
    /// Class DeviceInfoPanelData.
    /// </summary>
    public class DeviceInfoPanelData
    {
        /// <summary>
        /// Gets or sets the series.
        /// </summary>
        /// <value>The series.</value>
        [JsonProperty(PropertyName = "series")]
        public ICollection<DeviceInfoDataItem> Series { get; set; }
    }
}
