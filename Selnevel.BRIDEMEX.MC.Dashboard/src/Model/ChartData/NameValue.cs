using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Dashboard.Model.ChartData
{
    /// <summary>
    /// Data structure for common Highcharts graphics.
    /// </summary>
    /// <typeparam name="T">The type for <see cref="Value"/>.</typeparam>
    public class NameValue<T>
    {
        /// <summary>
        /// Gets or sets the name for this data item.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value for this data item.
        /// </summary>
        [JsonProperty("value")]
        public T Value { get; set; }
    }
}
