/*
 * Builds a language-specific tree of monitor items from the item file
 * resource/dcm/monitoritems.json and the SSDB values of one fixed device spec. Each listed path
 * becomes a chain of named nodes under a hidden root, and only the last node, a leaf, carries the
 * path. The selection constructor marks leaves, recounts them and opens every branch that holds a
 * selected leaf. Static helpers turn paths into display names or command ids, and widen a node set
 * through the file's relation groups. A missing or unreadable item file gives an empty tree and
 * empty relations.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb.DbModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DscMonitor.DcmNodes
{
    public class DcmNodeTree
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "tree")]
        public IList<DcmNode> Roots { get { return m_root.Children; } }

        [JsonProperty(PropertyName = "relations")]
        public readonly string[][] Relations;

        private readonly DcmNode m_root;

        /// <summary>
        /// Every SSDB lookup in this class uses this spec id.
        /// </summary>
        public const string ReferenceDeviceSpecId = "b1c3fd9b-f373-4ffd-853c-9c115291e006-0100";

        public DcmNodeTree(string lang)
        {
            // The unnamed root is not serialized itself; Roots exposes only its children.
            m_root = new DcmNode("", false);
            DcmNodeList nodeList = Load();
            if(nodeList == null) {
                Relations = new string[][] {};
                return;
            }

            Relations = nodeList.Relations;


            SsdbProvider ssdb = new SsdbProvider(ReferenceDeviceSpecId);

            IDictionary<string, ValueWithKeyPath> keyPathes = ssdb.GetValues(lang);
            foreach(string path in nodeList.Pathes)
            {
                // A path is skipped when the spec does not know it, it has no names, or its first
                // name is empty.
                if (keyPathes.TryGetValue(path, out ValueWithKeyPath pathValue) && pathValue.PathNames.Any() && pathValue.PathNames.ElementAt(0).Length > 0)
                {
                    DcmNode current = m_root;
                    // Text "-\n" is removed and "\n" becomes a space. Example: "Toner-\nLevel"
                    // gives "TonerLevel" and "Paper\nTray" gives "Paper Tray".
                    IEnumerable<string> pathNames = pathValue.PathNames.Select(n => n.Replace("-\\n", "").Replace("\\n", " "));
                    int lastIndex = pathNames.Count();
                    for (int i = 0; i < lastIndex; i++)
                    {
                        string name = pathNames.ElementAt(i);
                        // Paths with a shared prefix reuse the existing nodes. Example: [A, B, C]
                        // then [A, B, D] give inner nodes A and B, with leaves C and D whose
                        // Fullname values are "A : B : C" and "A : B : D".
                        if (!current.TryGetChild(name, out DcmNode child))
                        {
                            child = i == lastIndex - 1 ? new DcmNode(path, name, string.Join(" : ", pathNames), true) : new DcmNode(name, false);
                            current.AddChild(child);
                        }
                        current = child;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only nodes the spec knows with a non-empty first name, in input order, each as its
        /// display names cleaned and joined with " : ", as a leaf's Fullname in the tree.
        /// </summary>
        public static string[] NodesToNames(string[] nodes, string lang)
        {
            // Each call opens a provider and loads all values for the language. The item file is
            // not read.
            SsdbProvider ssdb = new SsdbProvider(ReferenceDeviceSpecId);

            IDictionary<string, ValueWithKeyPath> keyPathes = ssdb.GetValues(lang);

            return nodes.Aggregate(
                new List<String>(), 
                (List<string> a, string n) => {
                    if (keyPathes.TryGetValue(n, out ValueWithKeyPath pathValue))
                    {
                        if(pathValue.PathNames.Any() && pathValue.PathNames.ElementAt(0).Length > 0)
                        {
                            a.Add(string.Join(" : ", pathValue.PathNames.Select(p => p.Replace("-\\n", "").Replace("\\n", " "))));
                        }
                    }
                    return a;
                }
            ).ToArray();
        }

        public DcmNodeTree(IEnumerable<string> selected, string lang)
            : this(lang)
        {
            // Duplicate selections collapse into one. Marking must come before the recount, and
            // the recount before opening, because opening reads CountSelected.
            HashSet<string> hash = new HashSet<string>(selected);
            MarkAsSelected(m_root, hash);
            m_root.UpdateSelected();
            OpenSelectedNodes(m_root);
        }

        private void MarkAsSelected(DcmNode node, HashSet<string> selected)
        {
            // Only leaves can match, since inner nodes have a null Path.
            if(node.IsLeaf && selected.Contains(node.Path))
            {
                node.Selected = true;
            }
            foreach(DcmNode child in node.Children)
            {
                MarkAsSelected(child, selected);
            }
        }

        private void OpenSelectedNodes(DcmNode node)
        {
            // A node opens only when at least one leaf below it is selected.
            node.Opened = node.CountSelected > 0;
            foreach (DcmNode child in node.Children)
            {
                OpenSelectedNodes(child);
            }
        }

        public static string[] GetDcmCommandIds(string[] pathes)
        {
            // Only paths listed in the item file are used. Values come from English, and the
            // returned ids are distinct, in no set order.
            HashSet<string> hash = new HashSet<string>(pathes);

            // As in the constructor, a missing or unreadable item file gives an empty result.
            DcmNodeList nodeList = Load();
            if (nodeList == null)
            {
                return new string[] {};
            }

            SsdbProvider ssdb = new SsdbProvider(ReferenceDeviceSpecId);

            IDictionary<string, ValueWithKeyPath> keyPathes = ssdb.GetValues("en");
            HashSet<string> commandIds = new HashSet<string>();
            foreach (string path in nodeList.Pathes.Where(p => hash.Contains(p)))
            {
                if (keyPathes.TryGetValue(path, out ValueWithKeyPath pathValue))
                {
                    commandIds.Add(pathValue.DcmCommandID);
                }
            }
            return commandIds.ToArray();
        }

        /// <summary>
		/// 監視対象ノードを含む、親ノードの監視対象ノードを追加し監視対象ノードの配列を返します。
		/// </summary>
		/// <param name="nodes">監視対象ノードの配列</param>
		/// <returns>監視対象ノードの配列</returns>
        public static string[] GetMonitorNodes(string[] nodes)
        {
            HashSet<string> hashed = new HashSet<string>(nodes);

            // Each group is checked once, in file order, and all its members are added once one of
            // them is in the set. Example: groups [a, b] and [b, c] with input [c] give {c, b},
            // since the first group was checked before b was added.
            string[][] relations = Load()?.Relations ?? new string[][] {};
            foreach (string[] relation in relations)
            {
                foreach (string r in relation)
                {
                    if (hashed.Contains(r))
                    {
                        foreach (string rr in relation)
                        {
                            hashed.Add(rr);
                        }
                        // Once one member matches, the whole group has been added.
                        break;
                    }
                }
            }
            return hashed.ToArray();
        }

        private static DcmNodeList Load()
        {
            // Any read or parse failure gives null, and every caller handles null as empty.
            try
            {
                string text = File.ReadAllText(s_nodeListFilePath);
                return JsonConvert.DeserializeObject<DcmNodeList>(text);
            } catch
            {
                return null;
            }
        }

        /// <summary>
        /// The path is fixed once, under the application base directory.
        /// </summary>
        private static string s_nodeListFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resource", "dcm", "monitoritems.json");
    }
}
