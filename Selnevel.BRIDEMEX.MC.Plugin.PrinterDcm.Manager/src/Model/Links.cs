/*
 * Represents the devices and groups that a DSC is linked to and answers region questions about
 * them. FilterLinksByUsersRegion narrows both arrays to a user's regions, GetLinkedDevices expands
 * group links into member devices within the allowed regions, and IsAllLinksInRegions checks that
 * every link lies inside a set of regions. Both arrays are read without null checks, so they must
 * be set first.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model
{
    public class Links
    {
        [JsonProperty(PropertyName = "deviceIds")]
        public Guid[] DeviceIds { get; set; }

        [JsonProperty(PropertyName = "groupIds")]
        public Guid[] GroupIds { get; set; }

        /// <summary>
        /// Overwrites the arrays of the given instance and returns that same instance.
        /// </summary>
        public static Links FilterLinksByUsersRegion(Links links, string username)
        {
            var dAndGpair = RegionUtils.FilterDevicesAndGroupsByUserRegion(
                new System.Tuple<IEnumerable<Guid>, IEnumerable<Guid>>(links.DeviceIds, links.GroupIds),
                username);
            links.DeviceIds = dAndGpair.Item1.ToArray();
            links.GroupIds = dAndGpair.Item2.ToArray();
            return links;
        }

        public HashSet<Guid> GetLinkedDevices(RegionUtils.Regions regions)
        {
            // A caller with neither any-region access nor any region ids gets no devices at all.
            if (!regions.AnyRegion && !regions.RegionIds.Any())
            {
                return new HashSet<Guid>();
            }

            HashSet<Guid> deviceIds = GetManaged(DeviceIds); // make sure for individual links device are managed
            foreach (var g in GroupIds)
            {
                IEnumerable<DeviceBase> enu;
                // A provider is opened for each group, and ToList reads the members before that
                // provider is disposed.
                using (var np = new NodeProvider())
                {
                    // Only group members matching Manufacturer "Selnevel" are included. Direct
                    // device links are filtered by management, not by region.
                    enu = regions.AnyRegion
                        ? np.GetGroupMembers(g, q_selnevelDevices).ToList()
                        : np.GetGroupMembers(g, q_selnevelDevices).Where(d => regions.RegionIds.Contains(d.RegionId)).ToList();
                }

                enu.Select(d => d.DeviceId).ToList().ForEach(id => { deviceIds.Add(id); });
            }

            return deviceIds;
        }

        private HashSet<Guid> GetManaged(Guid[] deviceIds)
        {
            using (var pr = new PrinterDcmProvider())
            {
                return new HashSet<Guid>(pr.FilterManaged(deviceIds));
            }
        }

        // returns true iff all of the links are in those regions
        public bool IsAllLinksInRegions(IEnumerable<Guid> regions)
        {
            using (var nodeProvider = new NodeProvider())
            {
                // Devices pass only if the region lookup returns as many devices as are linked.
                // Groups pass only if they exist, are not any-region, and all their regions are in
                // the set. An empty GroupIds passes the group check.
                return this.DeviceIds.Length == nodeProvider.GetDevicesInRegions(this.DeviceIds, regions).Count() &&
                    this.GroupIds.All(
                        g =>
                        {
                            var grp = nodeProvider.GetDeviceGroup(g);
                            return grp == null ? false : !grp.AnyRegion && nodeProvider.GetDeviceGroupRegionIds(g).All(r => regions.Contains(r));
                        });
            }
        }

        private static Query q_selnevelDevices = new Query(new Filter[] { new Filter { Operation = Filter.Op.Equal, Name = "Manufacturer", Values = new string[] { "Selnevel" } } });
    }
}
