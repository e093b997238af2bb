/*
 * Serves the device-status panel by reading the current user's region settings, building a
 * region-limited query from them and returning the count of devices per error level as JSON. It
 * returns an empty string when the region filter is empty or no counts come back.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.Dashboard.Model;

namespace Selnevel.BRIDEMEX.MC.Dashboard.DeivceStatusCountPanel
{
    public class DeviceStatusCountPanelDashboardDataSource : DashboardDataSource
    {
        public DeviceStatusCountPanelDashboardDataSource(string lang, string userName) : base(lang, userName)
        {
        }

        public override string GetData(DataSourceRequest request)
        {
            // The provider stays open for both lookups and is disposed when the method returns on
            // any path.
            using (var np = new NodeProvider())
            {
                UserRegionDto userRegionDto = np.GetUserRegionInfo(Username);
                Query query = RegionUtils.GenerateQueryByUserRegion(userRegionDto);
                // When the region filter built from the user's settings is empty, no count query
                // runs and the panel gets an empty string instead of JSON.
                if (RegionUtils.IsFilterEmpty(RegionUtils.GetRegionFilterInQuery(query)))
                {
                    return string.Empty;
                }

                IDictionary<DeviceStatusDTO.ErrorLevel, int> dic = np.GetDeviceStatusCount(query);
                if (dic == null) return string.Empty;

                return JsonConvert.SerializeObject(dic);
            }
        }
    }
}
