namespace Selnevel.BRIDEMEX.MC.Dashboard.ManageRequestPanel
{
    using System;
    using System.Collections.Generic;
    using Dashboard.Model;
    using Newtonsoft.Json;

    /// <summary>
    /// Class ManageRequestPanelData.
    /// </summary>
    public class ManageRequestPanelData
    {
        /// <summary>
        /// Gets or sets the time.
        /// </summary>
        /// <value>The time.</value>
        [JsonProperty(PropertyName = "name")]
        public DateTime Time { get; set; }
        /// <summary>
        /// Gets or sets the series.
        /// </summary>
        /// <value>The series.</value>
        [JsonProperty(PropertyName = "series")]
        public ICollection<StackedVerticalBarData> Series { get; set; }
    }
}
