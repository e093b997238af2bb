/*
 * Data shapes for dashboard print-count charts, serialized by Newtonsoft.Json. A named panel holds
 * a series of name/value points. A grouped panel's "name" key carries Month, and its points carry
 * Year and a whole-number count. The last class holds a named set of three long counters.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard
{
    public class PrintCounterPanelData
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("series")]
        public IEnumerable<PrintCountData> Series { get; set; }
    }

    public class PrintCounterGroupedPanelData
    {
        [JsonProperty("name")]
        public string Month { get; set; }
        [JsonProperty("series")]
        public IEnumerable<PrintCountGroupedData> Series { get; set; }
    }

    public class PrintCountGroupedData
    {
        [JsonProperty("name")]
        public string Year { get; set; }
        [JsonProperty("value")]
        public long Count { get; set; }
    }

    public class PrintCountData
    {
        public PrintCountData() { }
        public PrintCountData(string name, double value) { Name = name; Value = value; }

        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("value")]
        public double Value { get; set; }
    }

    /// <summary>
    /// Has no JsonProperty attributes, so its keys serialize as the property names themselves, not
    /// as the lowercase keys used above.
    /// </summary>
    public class PrintCountTotalDuplexColorData
    {
        public long C00 { get; set; }
        public long C03 { get; set; }
        public long C09 { get; set; }
        public string Name { get; set; }
    }
}
