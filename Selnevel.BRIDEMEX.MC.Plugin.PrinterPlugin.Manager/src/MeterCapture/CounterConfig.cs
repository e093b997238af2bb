/*
 * Binds the "counters" array of the counter config file; entries are strings, and
 * GetDefaultCounters keeps only those that parse as integers.
 */
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.MeterCapture
{
    class CounterConfig
    {
        [JsonProperty(PropertyName = "counters")]
        public string[] Counters { get; set; }
    }
}
