using Newtonsoft.Json;
using System;
using System.Linq.Expressions;

namespace Selnevel.BRIDEMEX.MC.Manager.TableUtils
{
    /// <summary>
    /// Export settings for export
    /// </summary>
    public class ExportSettings
    {
        /// <summary>
        /// Specify the key which used for exporting
        /// </summary>
        [JsonProperty("key")]
        public string Key { get; set; }

        /// <summary>
        /// Specify the formatter function which format data to string
        /// </summary>
        [JsonIgnore]
        public Func<object, string> Formatter { get; set; }

        /// <summary>
        /// Specify to exportable column
        /// </summary>
        [JsonProperty("exportable")]
        public bool Exportable { get; set; }
    }

    /// <summary>
    /// Export settings for export
    /// </summary>
    public class ExportSettings<TMODEL> : ExportSettings
    {
        /// <summary>
        /// Specify the formatter function which format data to string
        /// </summary>
        [JsonIgnore]
        public Func<TMODEL, string> FormattedSelector { get; set; }
    }
}
