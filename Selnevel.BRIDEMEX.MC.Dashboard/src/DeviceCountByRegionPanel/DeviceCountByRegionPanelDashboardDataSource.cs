/*
 * Serves a panel that counts the user's visible devices per region. It loads all regions for name
 * lookup, derives the user's region filter, fetches the matching devices, groups them by region id
 * and returns a JSON array of entries holding id, name and count. An empty filter gives an empty
 * JSON array rather than an empty string. Names fall back to localized labels for devices with no
 * region or with a region id not in the loaded list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Dashboard.Model;

namespace Selnevel.BRIDEMEX.MC.Dashboard.DeviceCountByRegionPanel
{
    public class DeviceCountByRegionPanelDashboardDataSource : DashboardDataSource
    {
        public DeviceCountByRegionPanelDashboardDataSource(string lang, string userName) : base(lang, userName)
        {
        }

        public override string GetData(DataSourceRequest request)
        {
            IEnumerable<Region> regions;
            using (var np = new NodeProvider())
            {
                regions = np.GetRegions(null);
                Filter regionFilter = RegionUtils.GetRegionFilter(np.GetUserRegionInfo(Username));
                if (RegionUtils.IsFilterEmpty(regionFilter))
                {
                    return JsonConvert.SerializeObject(Array.Empty<CountByRegion>());
                }

                // A null filter is passed on as a null query rather than as a query holding a null
                // filter. Serializing inside the using block means any lazy enumeration of the
                // grouped sequence finishes before the provider is disposed.
                return JsonConvert.SerializeObject(
                    np.GetDevices(regionFilter == null ? null : new Query(new List<Filter>() { regionFilter }, null, null, null))
                        .GroupBy(d => d.RegionId)
                        .Select(g =>
                            new CountByRegion()
                                {RegionId = g.Key, Name = GetRegionName(regions, g.Key), Count = g.Count()}));
            }
        }

        /// <summary>
        /// Guid.Empty gets the "no region" label. Any other id not found among the loaded regions,
        /// or whose region has a null name, gets the "unknown region" label.
        /// </summary>
        private string GetRegionName(IEnumerable<Region> regions, Guid id)
        {
            if (id == Guid.Empty)
            {
                return L10N.X("base:device-count-by-region-panel.no-region", Language);
            }
            return regions.FirstOrDefault(r => r.RegionId == id)?.Name ??
                   L10N.X("base:device-count-by-region-panel.unknown-region", Language);
        }
    }
}
