/*
 * Builds a three-level breakdown of the user's visible devices for a drill-down panel: device
 * type, then manufacturer within each type, then product name within each manufacturer. Each item
 * is built from its group key and device count. Devices are fetched once under the user's region
 * query and grouped in memory after the provider is released. Manufacturers and products are
 * ordered by count as they are built, and top-level items are ordered by Value when serialized. An
 * empty region filter returns an empty JSON array.
 */
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Dashboard.Model;

namespace Selnevel.BRIDEMEX.MC.Dashboard.DeviceInfoPanel
{
    public class DeviceInfoPanelDashboardDataSource : DashboardDataSource
    {
        public DeviceInfoPanelDashboardDataSource(string lang, string userName) : base(lang, userName)
        {
        }

        public override string GetData(DataSourceRequest request)
        {
            var data = new List<DeviceInfoDataItem>();

            List<DeviceBase> deviceBases;
            using (var np = new NodeProvider())
            {
                UserRegionDto userRegionDto = np.GetUserRegionInfo(Username);
                Query query = RegionUtils.GenerateQueryByUserRegion(userRegionDto);
                if (RegionUtils.IsFilterEmpty(RegionUtils.GetRegionFilterInQuery(query)))
                {
                    return JsonConvert.SerializeObject(data);
                }

                // ToList materializes the devices while the provider is still open, because all
                // grouping happens after the using block.
                deviceBases = np.GetDevices(query).ToList();
            }

            // Example: 5 devices of type T from maker A (3 of product X, 2 of Y) produce item T(5)
            // with child A(5), which has children X(3) and Y(2).
            deviceBases.GroupBy(d => d.DeviceType).ToList().ForEach(
                d =>
                {
                    var deviceTypeDataItem = new DeviceInfoDataItem(d.Key, d.Count());
                    deviceTypeDataItem.Children = GetManufacturerInfo(d.ToList());
                    data.Add(deviceTypeDataItem);
                });
            return JsonConvert.SerializeObject(data.OrderByDescending(d => d.Value));
        }

        private ICollection<DeviceInfoDataItem> GetManufacturerInfo(List<DeviceBase> deviceBases)
        {
            var makers = new List<DeviceInfoDataItem>();
            // OrderByDescending is a stable sort, so manufacturers with equal counts keep the
            // order in which they were first seen.
            deviceBases.GroupBy(d => d.Manufacturer).OrderByDescending(d => d.Count()).ToList().ForEach(
                d =>
                {
                    var manufacturerDataItem = new DeviceInfoDataItem(d.Key, d.Count());
                    manufacturerDataItem.Children = GetProductionInfo(d.ToList());
                    makers.Add(manufacturerDataItem);
                });
            return makers;
        }

        private ICollection<DeviceInfoDataItem> GetProductionInfo(List<DeviceBase> deviceBases)
        {
            var products = new List<DeviceInfoDataItem>();
            deviceBases.GroupBy(d => d.ProductName).OrderByDescending(d => d.Count()).ToList().ForEach(
                d =>
                {
                    var deviceTypeDataItem = new DeviceInfoDataItem(d.Key, d.Count());
                    products.Add(deviceTypeDataItem);
                });
            return products;
        }
    }
}
