/*
 * Turns flat device groups, whose names are separator-delimited paths such as "A/B/C" with
 * separator "/", into a forest of DeviceGroupNodeTree nodes. Groups are bucketed by their first
 * segment, and the buckets are ordered by that segment. Each bucket is walked one depth at a time,
 * emitting a node for each real group and a placeholder node, with a null Group, for intermediate
 * paths that no group names. Finally, children are linked under their parents, and only the root
 * nodes stay in the returned list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Node.Utils
{
    public static class DeviceGroupAnalyser
    {
        public static ICollection<DeviceGroupNodeTree> GetDeviceGroupNodeTrees(
            IEnumerable<DeviceGroupBase> deviceGroups, string separator, bool ascending)
        {
            // A null deviceGroups flows through as null; ReGroup then returns an empty dictionary,
            // so the result is an empty list.
            var converted = deviceGroups?.Select(g => Convet(g));
            var converedtoList = converted?.ToList();
            var groupTree = ReGroup(converedtoList, separator);

            var sortedTree = ascending
                ? groupTree.OrderBy(g => g.Key)
                : groupTree.OrderByDescending(g => g.Key);

            var groupNodeTrees = new List<DeviceGroupNodeTree>();
            foreach (var item in sortedTree)
            {
                var deviceGroupNodeTrees = new List<DeviceGroupNodeTree>();
                var subGroups = item.Value;

                GetDeviceGroupNodeTree(1, subGroups, separator, deviceGroupNodeTrees);
                groupNodeTrees.AddRange(deviceGroupNodeTrees);
            }
            // Several deep groups can emit the same placeholder, so duplicates are dropped using
            // DeviceGroupNodeTree's own equality.
            groupNodeTrees = groupNodeTrees.Distinct().ToList();

            FillChildrenInfo(groupNodeTrees, separator);
            return groupNodeTrees;
        }

        private static KeyValuePair<string, DeviceGroupBase> Convet(DeviceGroupBase group)
        {
            return new KeyValuePair<string, DeviceGroupBase>(group.Name, group);
        }

        private static Dictionary<string, List<DeviceGroupBase>> ReGroup(List<KeyValuePair<string, DeviceGroupBase>> groups,
            string separator)
        {
            var treeGroups = new Dictionary<string, List<DeviceGroupBase>>();
            groups?.ForEach(s =>
            {
                // The bucket key is the text before the first separator, or the whole name when
                // there is none.
                var tkey = GetParentGroupName(s.Value.Name, separator);
                if (treeGroups.ContainsKey(tkey))
                {
                    var list = treeGroups[tkey];
                    list.Add(s.Value);
                    treeGroups.Remove(tkey);
                    treeGroups.Add(tkey, list);
                    return;
                }

                var directory = new List<DeviceGroupBase>
                {
                    s.Value
                };
                treeGroups.Add(tkey, directory);
            });
            return treeGroups;
        }

        private static string GetParentGroupName(string name, string separator)
        {
            var index = name.IndexOf(separator);
            return index == -1 ? name : name.Substring(0, index);
        }

        private static void GetDeviceGroupNodeTree(int treeLevel, List<DeviceGroupBase> subGroups, string separator,
            List<DeviceGroupNodeTree> groupTree)
        {
            // Recursion ends once every group has been emitted and removed from subGroups.
            if (subGroups.Count <= 0 || treeLevel < 1) return;

            var matched = new List<DeviceGroupBase>();
            var included = new List<DeviceGroupBase>();

            subGroups.ForEach(g =>
            {
                // Depth is the number of segments, with every character of separator treated as a
                // delimiter; "A/B/C" has depth 3.
                var length = g.Name.Split(separator.ToCharArray()).Length;
                if (length == treeLevel)
                {
                    matched.Add(g);
                }
                else if (length > treeLevel)
                {
                    included.Add(g);
                }
            });

            matched.ForEach(m =>
            {
                // Removing matched groups leaves only deeper groups for the next level.
                groupTree.Add(GenerateDeviceGroupNodeTree(GetName(treeLevel - 1, m.Name, separator), m.Name, separator, m));
                subGroups.Remove(m);
            });

            included.ForEach(i =>
            {
                // A placeholder is added only when no real group at this level is an ancestor.
                // With only "A/B/C", level 1 emits placeholder "A", level 2 emits "A/B", and level
                // 3 emits the real "A/B/C".
                if (!matched.Any(m => IsChild(i.Name, m.Name, separator)))
                {
                    groupTree.Add(GenerateDeviceGroupNodeTree(GetName(treeLevel - 1, i.Name, separator), 
                        GetName(treeLevel, i.Name, separator), separator, null));
                }
            });

            GetDeviceGroupNodeTree(treeLevel + 1, subGroups, separator, groupTree);
        }

        private static DeviceGroupNodeTree GenerateDeviceGroupNodeTree(string parent, string path, string separator, DeviceGroupBase groupBase)
        {
            var name = string.Empty;
            if (string.IsNullOrEmpty(parent))
            {
                // For a root, the name is the path without a leading separator, so "/A" becomes
                // "A"; that name then differs from its path.
                name = path.IndexOf(separator) == 0 ? path.Substring(separator.Length) : path;
            }
            else
            {
                // The name is the path minus the parent prefix and the separator; parent "A/B" and
                // path "A/B/C" give "C".
                name = path.Substring(parent.Length + separator.Length);
            }

            return new DeviceGroupNodeTree
            {
                Name = name,
                Path = path,
                Group = groupBase
            };
        }

        private static string GetName(int treeLevel, string name, string separator)
        {
            // Level 0 means there is no parent, which GenerateDeviceGroupNodeTree reads as a root.
            if (treeLevel == 0) return string.Empty;

            var builder = new StringBuilder();
            var keys = name.Split(separator.ToCharArray());
            for (int i = 0; i < treeLevel; i++)
            {
                builder.Append(keys[i] + separator);
            }

            // Strips the trailing separator; GetName(2, "A/B/C", "/") returns "A/B".
            builder = builder.Remove(builder.Length - separator.Length, separator.Length);
            return builder.ToString();
        }

        private static void FillChildrenInfo(List<DeviceGroupNodeTree> deviceGroupNodeTrees,
            string separator)
        {
            // Roots are nodes whose Name equals Path, which holds only for first-level nodes
            // without a leading separator.
            deviceGroupNodeTrees.Where(d => d.Name == d.Path)?.ToList().ForEach(p =>
            {
                FillChildrenInfo(p, deviceGroupNodeTrees, separator);
            });

            // Non-root nodes remain reachable through their parents' Children arrays.
            deviceGroupNodeTrees.RemoveAll(d => d.Name != d.Path);
        }

        private static void FillChildrenInfo(DeviceGroupNodeTree parent, List<DeviceGroupNodeTree> deviceGroupNodeTrees,
            string separator)
        {
            // A direct child's path is the parent path, the separator and the child's own name.
            var children = deviceGroupNodeTrees.Where(d => (d.Name != d.Path) &&
                                                             d.Path == parent.Path + separator + d.Name);

            if (children.Any())
            {
                children.ToList().ForEach(c =>
                {
                    FillChildrenInfo(c, deviceGroupNodeTrees, separator);
                });

                parent.Children = children.ToArray();
            }
        }

        private static bool IsChild(string currentPath, string parentPath, string separator)
        {
            // The parent path must be followed by the separator, so "AB/C" is not a child of "A".
            if (currentPath.IndexOf(parentPath) == 0)
            {
                var tmp = currentPath.Substring(parentPath.Length);
                if (!string.IsNullOrEmpty(tmp) && tmp.StartsWith(separator))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
