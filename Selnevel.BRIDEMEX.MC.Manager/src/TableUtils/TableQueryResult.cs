using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.TableUtils
{
    /// <summary>
    /// <see cref="DataSourceSettings.From"/>'s result.
    /// </summary>
    public abstract class TableQueryResult
    {
        /// <summary>
        /// Model list for displaying.
        /// </summary>
        [JsonProperty("data", Required = Required.Always)]
        public IEnumerable Data { get; protected set; }

        /// <summary>
        /// Total count of data source queried by query.
        /// If this field is set to null, this value will be calculated by Data field to present total count. 
        /// </summary>
        [JsonProperty("count", NullValueHandling = NullValueHandling.Ignore)]
        public int? Count { get; set; }
    }

    /// <summary>
    /// <see cref="DataSourceSettings.From"/>'s result.
    /// </summary>
    public class TableQueryResult<T> : TableQueryResult
    {
        /// <summary>
        /// Model list for displaying.
        /// </summary>
        [JsonProperty("data", Required = Required.Always)]
        new public ICollection<T> Data { get { return base.Data as ICollection<T>; } set { base.Data = value; } }
    }
}
