using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Dashboard.Model.ChartData
{
    using Newtonsoft.Json;

    /// <summary>
    /// Data structure for common Highcharts graphics.
    /// </summary>
    /// <typeparam name="T">The type of the value for the nested <see cref="NameValue{T}"/> series.</typeparam>
    public class SeriesData<T>
    {
        /// <summary>
        /// Gets or sets the name of the data series.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the actual list of data points of the series.
        /// </summary>
        [JsonProperty("series")]
        public IEnumerable<NameValue<T>> Series { get; set; }
    }
}
