/*
 * Holds a named set of monitored nodes together with their groups. Count and the JSON output
 * follow Nodes, and ToArray and ToText convert between arrays and comma-separated text.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DscMonitor.DcmNodes;
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model
{
    public class DscMonitorItems
    {
        [JsonProperty(PropertyName = "monitorItemsId")]
        public Guid MonitorItemsId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Reads Nodes.Length, so Nodes must be set before serialization or Duplicate.
        /// </summary>
        [JsonProperty(PropertyName = "count")]
        public int Count => Nodes.Length;

        public string[] Nodes { get; set; }
        public string[] Groups { get; set; }

        public DscMonitorItems()
        { }

        public DscMonitorItems(string name, string[] nodes, string[] groups)
        {
            MonitorItemsId = Guid.NewGuid();
            Name = name;
            Nodes = nodes;
            Groups = groups;
        }

        internal static string[] ToArray(string text)
        {
            // ToArray and ToText undo each other only when no item contains a comma; an empty
            // string gives one empty item.
            return text.Split(',');
        }

        internal static string ToText(string[] array)
        {
            return string.Join(",", array);
        }

        public DscMonitorItems Duplicate()
        {
            var ret = new DscMonitorItems();
            // The copy gets a fresh id and its own arrays, so replacing entries in its arrays
            // leaves the original's arrays unchanged.
            ret.MonitorItemsId = Guid.NewGuid();
            ret.Name = Name;
            ret.Nodes = new string[Count];
            Nodes.CopyTo(ret.Nodes, 0);
            ret.Groups = new string[Groups.Length];
            Groups.CopyTo(ret.Groups, 0);
            return ret;
        }
    }
}
