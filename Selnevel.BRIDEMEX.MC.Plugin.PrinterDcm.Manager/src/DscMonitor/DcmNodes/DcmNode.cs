/*
 * Models one entry of a selectable tree shown as JSON, with its path, names, leaf flag, selection,
 * selected count, open state and children. AddChild keeps sibling names unique, so callers look a
 * child up with TryGetChild before adding one. UpdateSelected recounts selection from the bottom
 * up, counting leaves only. DcmNodeList holds the deserialized item paths and groups of related
 * paths.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DscMonitor.DcmNodes
{
    public class DcmNode
    {
        [JsonProperty(PropertyName = "path")]
        public string Path { get; private set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "fullname")]
        public string Fullname { get; set; }

        [JsonProperty(PropertyName = "isLeaf")]
        public bool IsLeaf { get; set; }

        [JsonProperty(PropertyName = "selected")]
        public bool Selected { get; set; }

        [JsonProperty(PropertyName = "countSelected")]
        public int CountSelected { get; set; }

        [JsonProperty(PropertyName = "opened")]
        public bool Opened { get; set; }

        [JsonProperty(PropertyName = "children")]
        public IList<DcmNode> Children { get; private set; } = new List<DcmNode>();

        /// <summary>
        /// Builds an inner node, whose Path is null and Fullname unset.
        /// </summary>
        public DcmNode(string name, bool isLeaf)
        {
            Path = null;
            Name = name;
            IsLeaf = isLeaf;
        }

        public DcmNode(string path, string name, string fullname, bool isLeaf)
        {
            Path = path;
            Name = name;
            Fullname = fullname;
            IsLeaf = isLeaf;
        }

        public void AddChild(DcmNode child)
        {
            // A second child with the same Name throws InvalidOperationException, so each name
            // appears once among siblings.
            if (Children.Any(c => c.Name == child.Name))
            {
                throw new InvalidOperationException();
            }
            Children.Add(child);
        }

        public bool TryGetChild(string name, out DcmNode child)
        {
            child = Children.FirstOrDefault(c => c.Name == name);
            return child != null;
        }

        /// <summary>
        /// Sets the flag on this node and its whole subtree, then recounts the selected leaves
        /// below it.
        /// </summary>
        private void Check(bool check)
        {
            Selected = check;
            if (!IsLeaf && Children != null)
            {
                foreach (DcmNode child in Children) {
                    child.Check(check);
                }
            }
            UpdateSelected();
        }

        public int UpdateSelected()
        {
            if (IsLeaf)
            {
                CountSelected = Selected ? 1 : 0;
            }
            else if (Children != null)
            {
                // Counts only selected leaves. Example: two selected leaves and one unselected
                // leaf under a node give 2, whatever the node's own Selected flag is.
                CountSelected = Children.Aggregate(0, (int sum, DcmNode child) => sum + child.UpdateSelected());
            }
            return CountSelected;
        }
    }

    class DcmNodeList
    {
        [JsonProperty(PropertyName = "pathes")]
        public string[] Pathes { get; set; }

        [JsonProperty(PropertyName = "relations")]
        public string[][] Relations { get; set; }
    }
}
