/*
 * Builds the JSON list of printer supplies expected to run out soon, for a dashboard panel.
 * GetData limits the results to the user's regions. It returns an empty array when the user has no
 * region filter, when the chosen device group id is not valid, or when a chosen region lies
 * outside the user's regions. A chosen region is folded into the region filter instead of being
 * passed as a device group id. The remaining yields are filtered by runout and last-modified
 * dates, sorted by PerMille, and paired with each device's location and map flag.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Dashboard;
using Selnevel.BRIDEMEX.MC.Dashboard.Model;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device;
using Selnevel.BRIDEMEX.MC.ManagerCore.Provider;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard.PrintSuppliesPanel
{
    /// <summary>
    /// PrintSuppliesPanel DataSource
    /// </summary>
    public class PrintSuppliesPanelDashboardDataSource : DashboardDataSource
    {
        /// <summary>
        /// DataSource constructor
        /// </summary>
        /// <param name="lang"></param>
        /// <param name="userName"></param>
        public PrintSuppliesPanelDashboardDataSource(string lang, string userName)
            : base(lang, userName)
        {
        }

        /// <summary>
        /// GetData
        /// </summary>
        /// <param name="request"></param>
        /// <returns>List of supplies data</returns>
        public override string GetData(DataSourceRequest request)
        {
            PrintSuppliesPanelSettings settings = JsonConvert.DeserializeObject<PrintSuppliesPanelSettings>(request.Settings);
            using (NodeProvider provider = new NodeProvider())
            {
                // The user's region info becomes a query whose region filter bounds every later
                // lookup in this method.
                var userRegion = provider.GetUserRegionInfo(Username);
                var queryWithUserRegion = RegionUtils.GenerateQueryByUserRegion(userRegion);

                // exit early if the user has no region.
                if (RegionUtils.IsFilterEmpty(RegionUtils.GetRegionFilterInQuery(queryWithUserRegion)))
                    return JsonConvert.SerializeObject(new DeviceYieldRunout[0]);

                Guid deviceGroupId = settings.DeviceGroupId;
                // GetTypeOf decides whether the id names a region, which changes how it is applied
                // below.
                NodeProvider.TypeOfId idType = provider.GetTypeOf(deviceGroupId);
                if (!DeviceHelper.IsValidId(idType))
                    return JsonConvert.SerializeObject(new DeviceYieldRunout[0]);
                else if (idType == NodeProvider.TypeOfId.Region)
                {
                    // A region id is accepted only if it is among the user's regions, checked
                    // through the same provider.
                    bool found = RegionUtils.RegionInUserRegions(deviceGroupId, userRegion, provider);
                    if (!found)
                        return JsonConvert.SerializeObject(new DeviceYieldRunout[0]);

                    // merge the settings.DeviceGroupId as part of the new filter and that we don't have to search for specific device in the following lines.
                    deviceGroupId = Guid.Empty;
                    // The value from settings is used here because the local deviceGroupId was
                    // just cleared.
                    queryWithUserRegion = RegionUtils.MergeRegionFilter(queryWithUserRegion, new Guid[1] { settings.DeviceGroupId });
                }

                Filter[] filters = new Filter[]
                {
                     new Filter
                    {
                        // Both bounds are truncated to midnight UTC. For example, at 15:00 UTC on
                        // day D, runout must fall before day D+10 at 00:00, and the last change
                        // must come after day D-10 at 00:00.
                        Name="Runout",
                        Operation = Filter.Op.LESSTHANDATE,
                        Values = new string[] { DateTime.UtcNow.AddDays(10).Date.ToString() }
                    },
                    new Filter
                    {
                        Name="LastModified",
                        Operation = Filter.Op.MORETHANDATE,
                        Values = new string[] { DateTime.UtcNow.AddDays(-10).Date.ToString() }
                    }
                };
                var query = new Query(filters);
                using (ManagerProvider mp = new ManagerProvider())
                {
                    // Select is lazy, so SerializeObject is what enumerates the yields and calls
                    // GetDevice and DoesDeviceHaveMap once per yield. For that reason
                    // serialization happens while both providers are still inside their using
                    // blocks. Ascending PerMille puts the lowest values first.
                    var s = JsonConvert.SerializeObject(provider.GetDeviceYields(query, deviceGroupId, queryWithUserRegion?.Filters).OrderBy(y => y.PerMille).Select(y => new DeviceYieldRunoutWithLocation(y, provider.GetDevice(y.DeviceId).Location, mp.DoesDeviceHaveMap(y.DeviceId))));
                    return s;
                }
            }

        }
    }
}
