using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Discovery
{
    /// <summary>
    /// The print discovery task contents.
    /// </summary>
    public class PrinterDiscoveryTaskContents
    {
        /// <summary>
        /// Gets or sets a value indicating whether the run post procs.
        /// </summary>
        [JsonProperty(PropertyName = "runPostProcs")]
        public bool RunPostProcs { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the as managed.
        /// </summary>
        [JsonProperty(PropertyName = "asManaged")]
        public bool AsManaged { get; set; }

        /// <summary>
        /// Gets or sets the filters.
        /// </summary>
        [JsonProperty(PropertyName = "filters")]
        public Filter[] Filters { get; set; }
    }
}
