/*
 * Returns the data for a map panel as one JSON object: the regions the user may choose from and
 * the maps available for them. The user's region info is read through one provider, which is then
 * disposed. Region names and ids are derived from that info. Maps are fetched through a second
 * provider, filtered by the region ids only when regions are enabled, and sorted by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.ManagerCore.Model;
using Selnevel.BRIDEMEX.MC.ManagerCore.Provider;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.TaskControl.Model.RequestInfo;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Dashboard.Model;

namespace Selnevel.BRIDEMEX.MC.Dashboard.DeviceMapPanel
{
    public class DeviceMapPanelDashboardDataSource : DashboardDataSource
    {
        public DeviceMapPanelDashboardDataSource(string lang, string userName) : base(lang, userName) { }

        public override string GetData(DataSourceRequest request)
        {
            var settings = JsonConvert.DeserializeObject<DeviceMapPanelSettings>(request.Settings);

            UserRegionDto userRegionDto;
            using (var np = new NodeProvider())
            {
                userRegionDto = np.GetUserRegionInfo(Username);
            }
            
            IDictionary<string, Guid> regions = GerUserRegions(userRegionDto);
            // When regions are disabled, null is passed so the map lookup gets no region ids at
            // all, not the placeholder Guid.Empty entry.
            IEnumerable<Map> maps = GetMaps(userRegionDto.IsRegionEnable ? regions.Values : null);

            var retObject = new DeviceMapPanelData
            {
                Regions = regions.Select(kv => new RegionNameNId() { Name = kv.Key, RegionId = kv.Value }),
                Maps = maps,
            };
            return JsonConvert.SerializeObject(retObject);
        }

        private static IEnumerable<Map> GetMaps(IEnumerable<Guid> regions)
        {
            using (var mp = new ManagerProvider())
            {
                return mp.GetMaps(regions).OrderBy(m => m.Name);
            }
        }

        /// <summary>
        /// With regions disabled, the result is a single placeholder entry of empty name and
        /// Guid.Empty. Otherwise each region name maps to its id, and the same placeholder is added
        /// when IsAnyRegion is set. ToDictionary throws on duplicate region names, and Add throws
        /// if a region already has an empty name.
        /// </summary>
        private IDictionary<string, Guid> GerUserRegions(UserRegionDto userRegionDto)
        {
            if (!userRegionDto.IsRegionEnable)
            {
                return new Dictionary<string, Guid>() {{string.Empty, Guid.Empty}};
            }
            IDictionary<string, Guid> regions = userRegionDto.RegionInfo.Regions.ToDictionary(
                r => r.Name, r => r.RegionId);
            if (userRegionDto.RegionInfo.IsAnyRegion)
            {
                regions.Add(string.Empty, Guid.Empty);
            }
            return regions;
        }
    }
}
