/*
 * Builds a device table in which each row carries an alert popup text and a map flag. The loader
 * given to DataFrom writes the user's region filter into the query. It returns no rows when the id
 * type is invalid, the filter is empty, or a region lies outside the user's regions. Otherwise it
 * fetches devices and copies each one into a DeviceWithAlertDescription, adding popup and map data
 * through per-row provider calls. After registering the loader, options can remove columns from
 * the inherited ColumnSettings. The shorter overloads forward nulls.
 */
using Selnevel.BRIDEMEX.MC.ManagerCore.Provider;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Node;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device.Base
{
    public class DeviceWithAlertDescriptionTableSettingsBase : DeviceTableSettings
    {
        public DeviceWithAlertDescriptionTableSettingsBase(string Language)
            : base(Language)
        {
        }

        protected void BuildDataSource(Guid groupId, UserRegionDto userRegion, IDictionary<string, bool> options)
        {
            DataFrom<NodeProvider>((query, provider) =>
            {
                var groupIdType = provider.GetTypeOf(groupId);

                if (!DeviceHelper.IsValidId(groupIdType))
                {
                    return new DeviceWithAlertDescription[] { };
                }

                var uRegion = userRegion ?? provider.GetUserRegionInfo(Username);
                // The region filter is written into the query itself and then read back, so the
                // emptiness check sees what the provider will receive.
                query = Selnevel.BRIDEMEX.MC.ManagerCore.Region.RegionUtils.SetRegionFilter(query, uRegion);

                var regionFilter = Selnevel.BRIDEMEX.MC.ManagerCore.Region.RegionUtils.GetRegionFilterInQuery(query);
                if (Selnevel.BRIDEMEX.MC.ManagerCore.Region.RegionUtils.IsFilterEmpty(regionFilter))
                {
                    return new DeviceWithAlertDescription[] { };
                }

                if (groupIdType == NodeProvider.TypeOfId.Region)
                {
                    if (!Selnevel.BRIDEMEX.MC.ManagerCore.Region.RegionUtils.RegionInUserRegions(groupId, uRegion, provider))
                    {
                        return new DeviceWithAlertDescription[] { };
                    }

                    // A region id narrows the query. Because its type is not DeviceGroup, the
                    // devices are then fetched through GetDevicesWithAgentName rather than as
                    // group members.
                    query = Selnevel.BRIDEMEX.MC.ManagerCore.Region.RegionUtils.MergeRegionFilter(query, new[] { groupId });
                }

                // Only DeviceGroup ids use the group-member lookup. Every other valid id type
                // lists the devices that match the query.
                var devices = groupIdType == NodeProvider.TypeOfId.DeviceGroup ? provider.GetGroupMembersWithAgentName(groupId, query) : provider.GetDevicesWithAgentName(query);
                // Rows are enriched only for a positive Take. For example, Take = 25 triggers
                // popup and map lookups, while a null or zero Take skips them.
                bool isWebUI = query.Take != null && query.Take.Value > 0;
                return devices.Select(d =>
                             {
                                 // Alerts are set on each device before it is mapped into the
                                 // description type.
                                 return DeviceTableSettings.SetAlerts(d, Language);
                             }).Select(deviceBase => MapToDeviceWithDescription(deviceBase, isWebUI));
            });

            // Column removal runs immediately at call time, unlike the loader. With null or empty
            // options, every inherited column stays.
            if (options == null || options.Count == 0)
            {
                return;
            }

            // Only an explicit false removes a column. A missing key or true keeps it, and
            // includeIp removes both the IPv4 and IPv6 columns.
            if (options.TryGetValue("includeIp", out bool result) && !result)
            {
                var ipColumn = ColumnSettings.Find(c => c.Id == "ipv4Address");
                ColumnSettings.Remove(ipColumn);
                ipColumn = ColumnSettings.Find(c => c.Id == "ipv6Address");
                ColumnSettings.Remove(ipColumn);
            }

            if (options.TryGetValue("includeMac", out result) && !result)
            {
                var macColumn = ColumnSettings.Find(c => c.Id == "macAddress");
                ColumnSettings.Remove(macColumn);
            }

            if (options.TryGetValue("includeHost", out result) && !result)
            {
                var hostColumn = ColumnSettings.Find(c => c.Id == "hostname");
                ColumnSettings.Remove(hostColumn);
            }

            if (options.TryGetValue("includeSerial", out result) && !result)
            {
                var serialColumn = ColumnSettings.Find(c => c.Id == "serialNumber");
                ColumnSettings.Remove(serialColumn);
            }
        }

        protected void BuildDataSource(Guid groupId)
        {
            BuildDataSource(groupId, null, null);
        }

        protected void BuildDataSource(Guid groupId, UserRegionDto userRegion)
        {
            BuildDataSource(groupId, userRegion, null);
        }

        protected void BuildDataSource(UserRegionDto userRegion = null)
        {
            DataFrom<NodeProvider>((query, provider) =>
            {
                // The same region filtering as above, but with no group id: there is no id-type
                // check and no region-membership check.
                var uRegion = userRegion ?? provider.GetUserRegionInfo(Username);
                query = Selnevel.BRIDEMEX.MC.ManagerCore.Region.RegionUtils.SetRegionFilter(query, uRegion);

                var regionFilter = Selnevel.BRIDEMEX.MC.ManagerCore.Region.RegionUtils.GetRegionFilterInQuery(query);
                if (Selnevel.BRIDEMEX.MC.ManagerCore.Region.RegionUtils.IsFilterEmpty(regionFilter))
                {
                    return new DeviceWithAlertDescription[] { };
                }

                var devices = provider.GetDevicesWithAgentName(query);
                if (devices == null)
                {
                    // A null result from the provider is passed through as null rather than as an
                    // empty sequence.
                    return null;
                }
                // This path calls MapToDeviceWithDescription with the default isWebUI of true, so
                // every row is enriched whatever the paging. SetAlerts is not applied here.
                return devices.Select(deviceBase => MapToDeviceWithDescription(deviceBase));
            });
        }

        /// <summary>
        /// When isWebUI is true, a new NodeProvider and ManagerProvider are opened for each row and
        /// disposed by the using blocks. A null, empty or whitespace-only status falls back to a
        /// localized "no alert description" text.
        /// </summary>
        private DeviceWithAlertDescription MapToDeviceWithDescription(DeviceBaseWithAgentName deviceBase, bool isWebUI = true)
        {
            var description = new DeviceWithAlertDescription(deviceBase);

            if (isWebUI)
            {
                using (var nodeProvider = new NodeProvider())
                using (var managerProvider = new ManagerProvider())
                {
                    description.Popup = nodeProvider.GetDeviceStatusForPopup(deviceBase.DeviceId)?.ToString();
                    if (string.IsNullOrEmpty(description.Popup?.Trim()))
                    {
                        description.Popup = X("devices.component.popup.no.alert.description");
                    }
                    description.HasMap = managerProvider.DoesDeviceHaveMap(deviceBase.DeviceId);

                    return description;
                }
            }

            return description;
        }
    }

    public class DeviceWithAlertDescription : DeviceBaseWithAgentName
    {
        public DeviceWithAlertDescription(DeviceBaseWithAgentName deviceBase)
        {
            // Copies every writable public property declared on or inherited by
            // DeviceBaseWithAgentName. Read-only properties are skipped, and Popup and HasMap are
            // not touched because they belong only to this subclass.
            foreach (var prop in typeof(DeviceBaseWithAgentName).GetProperties())
            {
                if (prop.CanWrite)
                {
                    prop.SetValue(this, prop.GetValue(deviceBase));
                }
            }
        }

        /// <summary>
        /// The JSON names are lower camel case: "popup" and "hasMap".
        /// </summary>
        [JsonProperty("popup")]
        public string Popup { get; set; }

        [JsonProperty("hasMap")]
        public bool HasMap { get; set; }
    }
}
