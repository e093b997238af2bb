/*
 * Supplies the device group tables of the web app, as flat lists and as trees, narrowed first by a
 * region filter from the query and then by the current user's region access. Each table settings
 * class registers a DataFrom delegate that reads the region filter, loads groups from the
 * NodeProvider and passes them to its own GetDeviceGroupsByFilterAndUserInfo or
 * GetDeviceGroupsByUserInfo. DeviceGroupUtils holds the shared access check and the recursive tree
 * pruning. The three ...AndRegions classes pair a group with region ids for JSON, and each writes
 * its RegionsIds property as "regionIds".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BRIDEMEX.SmartUI.Dashboard.Model;
using static Selnevel.BRIDEMEX.MC.Node.Model.DeviceGroupBase;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.DeviceGroup
{
    public class DeviceGroupAndRegions
    {
        public DeviceGroupAndRegions()
        {
        }

        public DeviceGroupAndRegions(DeviceGroupBase deviceGroup, Guid[] regionsIds)
        {
            DeviceGroup = deviceGroup;
            RegionsIds = regionsIds;
        }

        [JsonProperty(PropertyName = "deviceGroup")]
        public DeviceGroupBase DeviceGroup { get; set; }

        [JsonProperty(PropertyName = "regionIds")]
        public Guid[] RegionsIds { get; set; }
    }

    /// <summary>
    /// Same shape as DeviceGroupAndRegions but typed to StaticDeviceGroup, with only the
    /// two-argument constructor.
    /// </summary>
    public class StaticDeviceGroupAndRegions
    {

        public StaticDeviceGroupAndRegions(StaticDeviceGroup deviceGroup, Guid[] regionsIds)
        {
            DeviceGroup = deviceGroup;
            RegionsIds = regionsIds;
        }

        [JsonProperty(PropertyName = "deviceGroup")]
        public StaticDeviceGroup DeviceGroup { get; set; }

        [JsonProperty(PropertyName = "regionIds")]
        public Guid[] RegionsIds { get; set; }
    }
    public class DynamicDeviceGroupAndRegions
    {
        public DynamicDeviceGroupAndRegions(DynamicDeviceGroup deviceGroup, Guid[] regionsIds)
        {
            DeviceGroup = deviceGroup;
            RegionsIds = regionsIds;
        }

        [JsonProperty(PropertyName = "deviceGroup")]
        public DynamicDeviceGroup DeviceGroup { get; set; }

        [JsonProperty(PropertyName = "regionIds")]
        public Guid[] RegionsIds { get; set; }
    }

    public class DeviceGroupTableSettings : TableSettings<DeviceGroupBase>
    {
        public DeviceGroupTableSettings(string Language) : base(Language, "base")
        {
            DataFrom((Query query, NodeProvider provider) =>
            {
                var regionIdFilter = RegionUtils.GetRegionFilterInQuery(query);

                //empty filter regions
                if (RegionUtils.IsFilterEmpty(regionIdFilter))
                {
                    // Returns before anything is loaded from the provider. A null filter is a
                    // different case, handled below.
                    return new List<DeviceGroupBase>();
                }

                var deviceGroups = provider.GetDeviceGroups(query).ToList();
                // With no region filter in the query, only the user's own region access narrows
                // the list.
                if (regionIdFilter == null)
                {
                    return GetDeviceGroupsByUserInfo(provider, deviceGroups);
                }
                return GetDeviceGroupsByFilterAndUserInfo(provider, deviceGroups, regionIdFilter);
            });

            Table(
                Column(DeviceGroupBase => DeviceGroupBase.Name, X("device.group.name"), true, true, null, "name", Query("Name")),
                Column(DeviceGroupBase => DeviceGroupBase.GroupId, X("device.group.groupId"), false, true, null, "groupId"),
                Column(DeviceGroupBase => DeviceGroupBase.Type, X("device.group.type"), false, true, null, "type"),
                Column(DeviceGroupBase => DeviceGroupBase.LastModified, X("common.label.lastModified"), false, true, null, "lastModified", Query("LastModified"))
            );
        }

        /// <summary>
        /// Handles the region filter for the flat table. The filter values are region id strings.
        /// If one of them equals Guid.Empty's string form, region filtering is skipped and only the
        /// user check applies.
        /// </summary>
        private IEnumerable<DeviceGroupBase> GetDeviceGroupsByFilterAndUserInfo(NodeProvider provider, IEnumerable<DeviceGroupBase> deviceGroups, Filter regionIdFilter)
        {
            if (regionIdFilter.Values.Contains(Guid.Empty.ToString()))
            {
                return GetDeviceGroupsByUserInfo(provider, deviceGroups);
            }
            // Parsed at once with new Guid, so a malformed id throws FormatException out of the
            // DataFrom delegate.
            var regionIds = regionIdFilter.Values.Select(id => new Guid(id)).ToList();
            // Drops groups marked AnyRegion and keeps a group only when RegionUtils.IsContainsAll
            // holds for the picked ids against that group's region ids. The Where is lazy, so
            // GetDeviceGroupRegions runs once per group when the result is enumerated, not here.
            deviceGroups = deviceGroups.Where(g => !g.AnyRegion && RegionUtils.IsContainsAll(regionIds, provider.GetDeviceGroupRegions(g.GroupId).Select(r => r.RegionId)));
            return GetDeviceGroupsByUserInfo(provider, deviceGroups);
        }

        /// <summary>
        /// Returns the groups unchanged when region checks are off for the user named by Username,
        /// or when that user may see any region. Otherwise it lazily keeps only the groups that
        /// CanAccess allows.
        /// </summary>
        private IEnumerable<DeviceGroupBase> GetDeviceGroupsByUserInfo(NodeProvider provider, IEnumerable<DeviceGroupBase> deviceGroups)
        {
            var userRegionDto = provider.GetUserRegionInfo(Username);
            if (!userRegionDto.IsRegionEnable || userRegionDto.RegionInfo.IsAnyRegion)
            {
                return deviceGroups;
            }
            return deviceGroups.Where(d => DeviceGroupUtils.CanAccess(userRegionDto, d, provider));
        }
    }

    public static class DeviceGroupUtils
    {
        /// <summary>
        /// Prunes a group tree in place for one UserRegionDto and returns the same node, or null
        /// when nothing in it is left. Example: a parent that is denied, with one allowed child,
        /// comes back as the parent node with Group null and Children holding the child. A denied
        /// leaf returns null and is dropped from its parent's Children.
        /// </summary>
        public static DeviceGroupNodeTree RemoveNoAccessDeviceGroup(UserRegionDto userRegionDto, DeviceGroupNodeTree deviceGroupNodeTree, NodeProvider provider)
        {
            if (deviceGroupNodeTree.Group != null && !CanAccess(userRegionDto, deviceGroupNodeTree.Group, provider))
            {
                deviceGroupNodeTree.Group = null;
            }
            if (deviceGroupNodeTree.Children != null)
            {
                var children = deviceGroupNodeTree.Children.Select(c => RemoveNoAccessDeviceGroup(userRegionDto, c, provider)).Where(c => c != null);
                // ToArray runs the recursion for every child now, so the emptiness check below
                // sees the pruned children.
                deviceGroupNodeTree.Children = children.ToArray();
            }
            if (deviceGroupNodeTree.Group == null && (deviceGroupNodeTree.Children == null || deviceGroupNodeTree.Children.Length == 0))
            {
                return null;
            }
            return deviceGroupNodeTree;
        }

        /// <summary>
        /// Collects the region ids linked to the group and lets RegionUtils.CanEdit decide,
        /// together with the group's AnyRegion flag. A null region list from the provider is passed
        /// on as null.
        /// </summary>
        public static bool CanAccess(UserRegionDto userRegionDto, DeviceGroupBase deviceGroup, NodeProvider provider)
        {
            var deviceGroupRegions = provider.GetDeviceGroupRegions(deviceGroup.GroupId)?.Select(r => r.RegionId)?.ToList();
            return RegionUtils.CanEdit(userRegionDto, deviceGroup.AnyRegion, deviceGroupRegions);
        }
    }

    /// <summary>
    /// Tree version of the device group table. Rows are DeviceGroupNodeTree nodes, and column
    /// queries refer to DeviceGroupEntity fields.
    /// </summary>
    public class DeviceTreeGroupTableSettings : TableSettings<DeviceGroupNodeTree, DeviceGroupEntity>
    {
        public DeviceTreeGroupTableSettings(string Language) : base(Language, "base")
        {
            DataFrom((Query query, NodeProvider provider) =>
            {
                var regionIdFilter = RegionUtils.GetRegionFilterInQuery(query);

                //empty filter regions
                if (RegionUtils.IsFilterEmpty(regionIdFilter))
                {
                    return new List<DeviceGroupNodeTree>();
                }
                // The separator used to build the trees comes from JSON stored in the "base"
                // config section. The config provider is disposed when the delegate returns.
                using (var configProvider = new LocalConfigProvider())
                {
                    string jsonDeviceGroupSettings = configProvider.GetConfig("base", "device-group-separator$");
                    try
                    {
                        var deviceGroupSettings = JsonConvert.DeserializeObject<DeviceGroupSettings>(jsonDeviceGroupSettings);
                        // A null deserialization result passes a null separator to the provider
                        // instead of failing.
                        var deviceGroups = provider.GetDeviceGroupNodeTrees(deviceGroupSettings?.Separator, query);
                        if (regionIdFilter == null)
                        {
                            return GetDeviceGroupsByUserInfo(provider, deviceGroups);
                        }
                        return GetDeviceGroupsByFilterAndUserInfo(provider, deviceGroups, regionIdFilter);
                    }
                    catch
                    {
                        // Any exception raised in the try block makes the data source return null
                        // instead of a list.
                        return null;
                    }

                }

            });

            // The first column reuses Name with an empty header under the key "treeBtn". The other
            // columns read Group, which RemoveNoAccessDeviceGroup sets to null on nodes kept only
            // for their children.
            Table(
                Column(DeviceGroupNodeTree => DeviceGroupNodeTree.Name, "", true, true, null, "treeBtn"),
                Column(DeviceGroupNodeTree => DeviceGroupNodeTree.Name, X("device.group.name"), true, true, null, "name", Query(DeviceGroupEntity => DeviceGroupEntity.Name)),
                Column(DeviceGroupNodeTree => DeviceGroupNodeTree.Group.GroupId, X("device.group.groupId"), false, true, null, "groupId"),
                Column(DeviceGroupNodeTree => DeviceGroupNodeTree.Group.Type, X("device.group.type"), false, true, null, "type"),
                Column(DeviceGroupNodeTree => DeviceGroupNodeTree.Group.LastModified, X("common.label.lastModified"), false, true, null, "lastModified")
            );
        }

        /// <summary>
        /// Tree filter: the picked regions are wrapped as a UserRegionDto to prune the tree, then
        /// the user's own region info applies on top.
        /// </summary>
        private IEnumerable<DeviceGroupNodeTree> GetDeviceGroupsByFilterAndUserInfo(NodeProvider provider, IEnumerable<DeviceGroupNodeTree> deviceGroupNodeTrees, Filter regionIdFilter)
        {
            // Same Guid.Empty shortcut as the flat table: only the user's region access applies.
            if (regionIdFilter.Values.Contains(Guid.Empty.ToString()))
            {
                return GetDeviceGroupsByUserInfo(provider, deviceGroupNodeTrees);
            }
            UserRegionDto userRegionDto = GenerateUserRegionDto(regionIdFilter);
            return GetDeviceGroupsByUserInfo(provider, deviceGroupNodeTrees.Select(d => DeviceGroupUtils.RemoveNoAccessDeviceGroup(userRegionDto, d, provider)).Where(d => d != null));
        }

        /// <summary>
        /// Same rule as the flat table's user check, but applied by pruning each tree. Trees left
        /// empty come back null and are removed.
        /// </summary>
        private IEnumerable<DeviceGroupNodeTree> GetDeviceGroupsByUserInfo(NodeProvider provider, IEnumerable<DeviceGroupNodeTree> deviceGroupNodeTrees)
        {
            var userRegionDto = provider.GetUserRegionInfo(Username);
            if (!userRegionDto.IsRegionEnable || userRegionDto.RegionInfo.IsAnyRegion)
            {
                return deviceGroupNodeTrees;
            }
            return deviceGroupNodeTrees.Select(d => DeviceGroupUtils.RemoveNoAccessDeviceGroup(userRegionDto, d, provider)).Where(d => d != null);
        }

        /// <summary>
        /// Wraps the picked region ids as a region-enabled, not-any-region UserRegionDto, so the
        /// tree pruning can reuse CanAccess. ToList parses every id with new Guid at once, so a
        /// malformed id ends up in the DataFrom catch.
        /// </summary>
        private UserRegionDto GenerateUserRegionDto(Filter regionIdFilter)
        {
            var regions = regionIdFilter.Values.Select(v => new Node.Model.Region { RegionId = new Guid(v) });
            return new UserRegionDto
            {
                IsRegionEnable = true,
                RegionInfo = new RegionInfo
                {
                    IsAnyRegion = false,
                    Regions = regions.ToList()
                }
            };
        }
    }
}
