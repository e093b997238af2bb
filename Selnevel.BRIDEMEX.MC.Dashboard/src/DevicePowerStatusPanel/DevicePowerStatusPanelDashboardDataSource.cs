/*
 * Serves the power-status panel. For managed devices visible under the user's region query, it
 * gets a count per power status, drops the Unknown status and returns a JSON object keyed by
 * status name. An empty region filter returns an empty string instead.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Dashboard.Model;

namespace Selnevel.BRIDEMEX.MC.Dashboard.DevicePowerStatusPanel
{
    public class DevicePowerStatusPanelDashboardDataSource : DashboardDataSource
    {
        public DevicePowerStatusPanelDashboardDataSource(string lang, string userName) : base(lang, userName)
        {
        }

        public override string GetData(DataSourceRequest request)
        {
            using (var np = new NodeProvider())
            {
                UserRegionDto userRegionDto = np.GetUserRegionInfo(Username);
                Query query = RegionUtils.GenerateQueryByUserRegion(userRegionDto);
                if (RegionUtils.IsFilterEmpty(RegionUtils.GetRegionFilterInQuery(query)))
                {
                    return string.Empty;
                }

                IDictionary<DevStatus, int> dic = np.GetDevicePowerStatusCount(DeviceBase.DeviceState.Managed, query);

                // Keys go through ToString, so the JSON object is keyed by enum member names
                // rather than numbers.
                Dictionary<string, int> dicRet = dic.Where(kv => kv.Key != DevStatus.Unknown)
                                                    .ToDictionary(kv => kv.Key.ToString(), kv => kv.Value);
                if (dicRet == null) return string.Empty;

                return JsonConvert.SerializeObject(dicRet);
            }
        }
    }
}
