/*
 * Carries a posted set of monitor items and converts it into DscMonitorItems, keeping the posted
 * id and deriving Groups from the node list.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DscMonitor.DcmNodes;
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model
{
    public class DscMonitorItemsForPost
    {
        [JsonProperty(PropertyName = "monitorItemsId")]
        public Guid MonitorItemsId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "nodes")]
        public string[] Nodes { get; set; }

        public DscMonitorItems ToDscMonitorItems()
        {
            // Nodes is assigned by reference, so the result shares the posted array; Groups is
            // computed by DcmNodeTree.GetDcmCommandIds.
            return new DscMonitorItems
            {
                Name = Name,
                MonitorItemsId = MonitorItemsId,
                Nodes = Nodes,
                Groups = DcmNodeTree.GetDcmCommandIds(Nodes)
            };
        }
    }
}
