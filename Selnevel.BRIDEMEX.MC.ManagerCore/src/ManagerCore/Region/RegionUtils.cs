/*
 * Applies a user's region restrictions to permissions, query filters, and device or group lists.
 * Most methods first check UserRegionDto. When region handling is disabled or the user covers any
 * region, the user is unrestricted: checks pass, or no region filter is added. Otherwise the
 * user's region ids decide the result. The query helpers find, replace or intersect a single In
 * filter on a region column, which is named RegionId unless another name is given. Region sets are
 * stored as a string of comma-joined Guids, or "*" for any region, and the username-based helpers
 * open a NodeProvider on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.IPUtils;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Region
{
    public static class RegionUtils
    {
        /// <summary>
        /// The column name used by every overload that takes no column name.
        /// </summary>
        private const string DefaultRegionIdColumn = "RegionId";

        /// <summary>
        /// Marks "any region" in the string form built by GetRegionsStr and read by GetRegions.
        /// </summary>
        public const string AnyRegionStr = "*";

        /// <summary>
        /// An unrestricted user can edit anything. A restricted user can't edit an any-region
        /// target and needs every target region among their own. Null or empty regionIds, or a user
        /// with no regions, gives false through IsContainsAll.
        /// </summary>
        public static bool CanEdit(UserRegionDto userRegionDto, bool targetAnyRegion, IEnumerable<Guid> regionIds = null)
        {
            if (!userRegionDto.IsRegionEnable || userRegionDto.RegionInfo.IsAnyRegion)
            {
                return true;
            }

            if (targetAnyRegion)
            {
                return false;
            }

            var curRegionids = userRegionDto.RegionInfo.Regions?.Select(r => r.RegionId).ToList();
            return IsContainsAll(curRegionids, regionIds);
        }

        /// <summary>
        /// Viewing needs only an overlap, unlike CanEdit. For example, user regions {A,B} and
        /// targets {B,C} intersect to {B}, so the result is true. Any-region targets are visible to
        /// everyone. regionIds must not be null, because the HashSet constructor throws on null.
        /// </summary>
        public static bool CanView(UserRegionDto userRegionDto, bool targetAnyRegion, List<Guid> regionIds)
        {
            if (!userRegionDto.IsRegionEnable || userRegionDto.RegionInfo.IsAnyRegion)
            {
                return true;
            }

            if (targetAnyRegion)
            {
                return true;
            }

            var regions = new HashSet<Guid>(regionIds);

            var currRegionIds = userRegionDto.RegionInfo.Regions?.Select(r => r.RegionId) ?? Array.Empty<Guid>();
            regions.IntersectWith(currRegionIds);

            return regions.Any();
        }

        /// <summary>
        /// Null or empty on either side gives false, so an empty target set never counts as
        /// contained. For example, current {A,B} and target {A} gives true, while target {A,C}
        /// gives false.
        /// </summary>
        public static bool IsContainsAll(IEnumerable<Guid> currRegionIds, IEnumerable<Guid> targetRegionIds)
        {
            if (targetRegionIds == null || !targetRegionIds.Any() || currRegionIds == null || !currRegionIds.Any())
            {
                return false;
            }

            return targetRegionIds.All(t => currRegionIds.Contains(t));
        }

        /// <summary>
        /// Matches the filter name exactly and returns only the first match. It returns null when
        /// there is no query, no filters or no match.
        /// </summary>
        public static Filter GetRegionFilterInQuery(Query query, string columnName)
        {
            if (query == null || query.Filters == null || query.Filters.Count == 0)
            {
                return null;
            }

            return query.Filters.FirstOrDefault(f => f.Name == columnName);
        }

        public static Filter GetRegionFilterInQuery(this Query query)
        {
            return GetRegionFilterInQuery(query, DefaultRegionIdColumn);
        }

        /// <summary>
        /// Returns true for an unrestricted user. A restricted user passes only when at least one
        /// region is assigned.
        /// </summary>
        public static bool IsUserInAnyRegion(UserRegionDto userRegionDto)
        {
            if (!userRegionDto.IsRegionEnable || userRegionDto.RegionInfo.IsAnyRegion)
            {
                return true;
            }

            return userRegionDto.RegionInfo.Regions != null && userRegionDto.RegionInfo.Regions.Any();
        }

        /// <summary>
        /// Flattens the addresses, ranges and host names of all regions into one set, keeping
        /// duplicates and skipping null lists. A null or empty input gives empty lists rather than
        /// nulls.
        /// </summary>
        public static RegionAddresses GetRegionAddresses(IEnumerable<Node.Model.Region> regions)
        {
            var addresses = new List<long>();
            var addressRanges = new List<AddressRange>();
            var fQdns = new List<string>();
            if (regions == null || !regions.Any())
            {
                return new RegionAddresses(addresses, addressRanges, fQdns);
            }

            foreach (var r in regions)
            {
                if (r.IPv4Addresses != null)
                {
                    addresses.AddRange(r.IPv4Addresses);
                }

                if (r.IPv4AddressRanges != null)
                {
                    addressRanges.AddRange(r.IPv4AddressRanges);
                }

                if (r.FQDNs != null)
                {
                    fQdns.AddRange(r.FQDNs);
                }
            }

            return new RegionAddresses(addresses, addressRanges, fQdns);
        }

        /// <summary>
        /// An ipv4 of 0 means the address is unknown. In that case the host name is resolved by DNS
        /// and its first IPv4 address is used, and any resolution failure is swallowed.
        /// </summary>
        public static bool IsDeviceInRegion(long ipv4, string hostName, RegionAddresses regionAddresses)
        {
            if (ipv4 == 0 && !string.IsNullOrEmpty(hostName))
            {
                try
                {
                    var ips = Dns.GetHostAddresses(hostName);
                    if (ips.Any(a => a.AddressFamily == AddressFamily.InterNetwork))
                    {
                        ipv4 = NetUtils.IPv4AddressToLong(ips.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork));
                    }
                }
                catch
                {
                    // ignored
                }

                // The host-name suffix test runs only when no address was passed in. A host name
                // ending with any listed FQDN matches, even if the address check would fail.
                if (regionAddresses.FQDNs?.FirstOrDefault(x => hostName.EndsWith(x)) != null)
                {
                    return true;
                }
            }

            // Ranges are inclusive at both ends. For example, the range 100..200 contains 150 and
            // 200. If resolution failed, ipv4 is still 0 and matches only an entry that covers 0.
            return regionAddresses.Addresses.Contains(ipv4)
                   || regionAddresses.AddressRanges.Any(address => address.FromAddr <= ipv4 && address.ToAddr >= ipv4);
        }

        /// <summary>
        /// Any region filter the caller already put on the column is removed first. The only region
        /// filter left is therefore the user's own, and unrestricted users end with none. The query
        /// is changed in place, except when it has no filter list, where a copy is returned. A null
        /// query or user gives null.
        /// </summary>
        public static Query SetRegionFilter(Query query, UserRegionDto userRegionDto, string columnName)
        {
            if (query == null || userRegionDto == null)
            {
                return null;
            }

            var filter = GetRegionFilterInQuery(query, columnName);
            if (filter != null)
            {
                query.Filters.Remove(filter);
            }

            if (!userRegionDto.IsRegionEnable || userRegionDto.RegionInfo.IsAnyRegion)
            {
                return query;
            }

            filter = GetRegionFilter(userRegionDto, columnName);
            if (filter == null)
            {
                return query;
            }

            if (query.Filters != null)
            {
                query.Filters.Add(filter);
                return query;
            }
            else
            {
                // A null filter list can't be added to, so a new query carries the filter and
                // keeps the sort and paging.
                return new Query(new List<Filter> {filter}, query.Sort, query.Skip, query.Take);
            }
        }

        public static Query SetRegionFilter(this Query query, UserRegionDto userRegionDto)
        {
            return SetRegionFilter(query, userRegionDto, DefaultRegionIdColumn);
        }

        /// <summary>
        /// Narrows the query to regionIds. If the query already filters that column, only the ids
        /// in both sets remain. For example, regionIds {A,B} and an existing filter {B,C} give In
        /// {B}. An empty intersection leaves an In filter with no values, which IsFilterEmpty
        /// reports. Ids are compared as Guid.ToString() strings.
        /// </summary>
        public static Query MergeRegionFilter(Query query, IEnumerable<Guid> regionIds, string columnName)
        {
            if (regionIds == null || !regionIds.Any())
            {
                return query;
            }

            var filter = GetRegionFilterInQuery(query, columnName);
            if (filter != null)
            {
                // Removing before the add below leaves exactly one filter on the column.
                query.Filters.Remove(filter);
            }

            var ids = new HashSet<string>(regionIds.Select(r => r.ToString()));
            if (filter != null)
            {
                ids.IntersectWith(filter.Values);
            }

            // A null query can reach this point because GetRegionFilterInQuery returns null for
            // it. A fresh query with no sort or paging is built instead.
            if (query == null)
            {
                query = new Query(new List<Filter>(), null, null, null);
            }

            if (query.Filters == null)
            {
                query = new Query(new List<Filter>(), query.Sort, query.Skip, query.Take);
            }

            query.Filters.Add(new Filter {Name = columnName, Operation = Filter.Op.In, Values = ids.ToArray()});
            return query;
        }

        public static Query MergeRegionFilter(this Query query, IEnumerable<Guid> regionIds)
        {
            return MergeRegionFilter(query, regionIds, DefaultRegionIdColumn);
        }

        /// <summary>
        /// Returns null when no restriction applies. Otherwise it returns a query holding only the
        /// user's region filter, with no sort or paging.
        /// </summary>
        public static Query GenerateQueryByUserRegion(UserRegionDto userRegionDto, string columnName)
        {
            if (userRegionDto == null || !userRegionDto.IsRegionEnable || userRegionDto.RegionInfo.IsAnyRegion)
            {
                return null;
            }

            return new Query(new List<Filter> {GetRegionFilter(userRegionDto, columnName)}, null, null, null);
        }

        public static Filter MergeRegionFilter(Filter filter, IEnumerable<Guid> regionIds)
        {
            return MergeRegionFilter(filter, regionIds, DefaultRegionIdColumn);
        }

        /// <summary>
        /// Same intersection as the query overload, but the result is always a new filter named
        /// columnName, whatever the name of the filter passed in. Empty regionIds return the input
        /// filter unchanged.
        /// </summary>
        public static Filter MergeRegionFilter(Filter filter, IEnumerable<Guid> regionIds, string columnName)
        {
            if (regionIds == null || !regionIds.Any())
            {
                return filter;
            }

            var ids = new HashSet<string>(regionIds.Select(r => r.ToString()));
            if (filter != null)
            {
                ids.IntersectWith(filter.Values);
            }

            return new Filter {Name = columnName, Operation = Filter.Op.In, Values = ids.ToArray()};
        }

        public static Query GenerateQueryByUserRegion(this UserRegionDto userRegionDto)
        {
            return GenerateQueryByUserRegion(userRegionDto, DefaultRegionIdColumn);
        }

        /// <summary>
        /// Returns null for an unrestricted user. A restricted user with a null region list gets a
        /// filter whose Values are null.
        /// </summary>
        public static Filter GetRegionFilter(UserRegionDto userRegionDto, string columnName)
        {
            if (!userRegionDto.IsRegionEnable || userRegionDto.RegionInfo.IsAnyRegion)
            {
                return null;
            }

            return new Filter
            {
                Name = columnName, Operation = Filter.Op.In,
                Values = userRegionDto.RegionInfo.Regions?.Select(r => r.RegionId.ToString()).ToArray()
            };
        }

        public static Filter GetRegionFilter(UserRegionDto userRegionDto)
        {
            return GetRegionFilter(userRegionDto, RegionUtils.DefaultRegionIdColumn);
        }

        /// <summary>
        /// A null filter means no restriction and gives false. A filter with no values restricts to
        /// nothing and gives true.
        /// </summary>
        public static bool IsFilterEmpty(this Filter filter)
        {
            return filter != null && (filter.Values == null || filter.Values.Length == 0);
        }

        /// <summary>
        /// The isAnyRegion flag wins over the ids. No ids give an empty string, which GetRegions
        /// reads back as an empty id set.
        /// </summary>
        public static string GetRegionsStr(IEnumerable<Guid> regionIds = null, bool isAnyRegion = false)
        {
            if (isAnyRegion)
            {
                return RegionUtils.AnyRegionStr;
            }

            return regionIds != null && regionIds.Any() ? string.Join(",", regionIds) : string.Empty;
        }

        /// <summary>
        /// Reverses GetRegionsStr. "*" gives any region, and blank gives no ids. Otherwise every
        /// comma-separated piece must parse as a Guid, or Guid.Parse throws.
        /// </summary>
        public static Regions GetRegions(string regions)
        {
            if (regions == RegionUtils.AnyRegionStr)
            {
                return new Regions(true, Array.Empty<Guid>());
            }

            return new Regions(false,
                string.IsNullOrWhiteSpace(regions) ? Array.Empty<Guid>() : regions.Split(',').Select(s => Guid.Parse(s))
                    .ToArray());
        }

        public class Regions
        {
            public bool AnyRegion { get; set; }

            public IEnumerable<Guid> RegionIds { get; set; }

            public Regions(bool anyRegion, IEnumerable<Guid> ids)
            {
                AnyRegion = anyRegion;
                RegionIds = ids;
            }
        }

        /// <summary>
        /// targetRegionIds is only checked for emptiness, and the isTarget predicate does the
        /// actual matching. Any region returns all targets, and no target regions returns none.
        /// </summary>
        public static IEnumerable<DeviceBase> FilterTargetByRegionIds(bool isAnyRegion,
            IEnumerable<Guid> targetRegionIds, IEnumerable<DeviceBase> targets, Func<DeviceBase, bool> isTarget)
        {
            if (isAnyRegion)
            {
                    return targets;
            }
            else if (targetRegionIds != null && targetRegionIds.Any())
            {
                return targets?.Where(d => isTarget(d));
            }
            else
            {
                return Enumerable.Empty<DeviceBase>();
            }
        }

        /// <summary>
        /// Returns true, with the region ids, only for a restricted user. A restricted user with no
        /// regions gets true and an empty set, so callers filter everything out. Unrestricted users
        /// get false and null.
        /// </summary>
        public static bool GetUserRegions(string username, out IEnumerable<Guid> regions)
        {
            using (var nodeProvider = new NodeProvider())
            {
                var userRegion = nodeProvider.GetUserRegionInfo(username);
                if (userRegion.IsRegionEnable && !userRegion.RegionInfo.IsAnyRegion)
                {
                    regions = userRegion.RegionInfo.Regions?.Select(r => r.RegionId).ToArray() ?? Array.Empty<Guid>();
                    return true;
                }
                else
                {
                    regions = null;
                    return false;
                }
            }
        }

        /// <summary>
        /// Item1 holds device ids and Item2 holds group ids. Unrestricted users get the same tuple
        /// back. Otherwise a group stays only if it isn't any-region and all its region ids are
        /// among the user's. A group with no region ids passes this test, whereas
        /// GetUserDeviceGroups drops it.
        /// </summary>
        public static Tuple<IEnumerable<Guid>, IEnumerable<Guid>>FilterDevicesAndGroupsByUserRegion(Tuple<IEnumerable<Guid>, IEnumerable<Guid>> links, string username)
        {
            IEnumerable<Guid> regions;
            if (GetUserRegions(username, out regions))
            {
                using (var nodeProvider = new NodeProvider())
                {
                    var devices = (links.Item1 != null ? nodeProvider.GetDevicesInRegions(links.Item1, regions).Select(d => d.DeviceId) : Array.Empty<Guid>()).ToList();
                    var groups = links.Item2?.Where(g =>
                        !nodeProvider.GetDeviceGroup(g).AnyRegion &&
                        nodeProvider.GetDeviceGroupRegionIds(g).All(r => regions.Contains(r))).ToList();
                    return new Tuple<IEnumerable<Guid>, IEnumerable<Guid>>(devices, groups);
                }
            }

            return links;
        }

        /// <summary>
        /// Null or empty input is returned before any user lookup. Devices are narrowed by
        /// NodeProvider.GetDevicesInRegions.
        /// </summary>
        public static IEnumerable<Guid> FilterDevicesByUserRegion(IEnumerable<Guid> deviceIds, string username)
        {
            if (deviceIds != null && deviceIds.Any() && GetUserRegions(username, out var regions))
            {
                using (var nodeProvider = new NodeProvider())
                {
                    return nodeProvider.GetDevicesInRegions(deviceIds, regions).Select(d => d.DeviceId).ToList();
                }
            }

            return deviceIds;
        }

        /// <summary>
        /// Uses the same group rule as FilterDevicesAndGroupsByUserRegion, with two provider calls
        /// per group. A null groupIds stays null.
        /// </summary>
        public static IEnumerable<Guid> FilterGroupsByUserRegion(IEnumerable<Guid> groupIds, string username)
        {
            if (GetUserRegions(username, out var regions))
            {
                using (var nodeProvider = new NodeProvider())
                {
                    return groupIds?.Where(g =>
                        !nodeProvider.GetDeviceGroup(g).AnyRegion &&
                        nodeProvider.GetDeviceGroupRegionIds(g).All(r => regions.Contains(r))).ToList();
                }
            }

            return groupIds;
        }

        /// <summary>
        /// Loads every group, then, for a restricted user, keeps the groups that aren't any-region
        /// and have at least one region, all of them among the user's. IsContainsAll gives false
        /// for a group with no regions or a user with no regions.
        /// </summary>
        public static IEnumerable<DeviceGroupBase> GetUserDeviceGroups(string username)
        {
            using (var provider = new NodeProvider())
            {
                var groups = provider.GetDeviceGroups(null).ToArray();
                if (GetUserRegions(username, out var regions))
                {
                    groups = groups.Where(g =>
                        !g.AnyRegion &&
                        IsContainsAll(regions, provider.GetDeviceGroupRegions(g.GroupId).Select(r => r.RegionId)))
                        .ToArray();
                }

                return groups;
            }
        }

        /// <summary>
        /// True for an unrestricted user, or when id is one of the user's regions.
        /// </summary>
        public static bool RegionInUserRegions(this Guid id, UserRegionDto userRegion, NodeProvider provider)
        {
            return !userRegion.IsRegionEnable || userRegion.RegionInfo.IsAnyRegion ||
                   (userRegion.RegionInfo.Regions?.Any(r => r.RegionId == id) ?? false);
        }
    }
}
