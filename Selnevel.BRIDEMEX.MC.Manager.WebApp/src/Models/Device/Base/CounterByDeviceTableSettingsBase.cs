/*
 * Builds a table of per-device counter values. BuildDataSource hands DataFrom a lambda that
 * returns no rows in three cases: the group id's type is not valid, the user's region filter is
 * empty, or a region id lies outside the user's regions. Otherwise the lambda asks the provider
 * for device life counts. BuildSettings assembles the columns separately: device name always,
 * serial number and IP addresses unless an option turns them off, hostname and MAC only when an
 * option turns them on, then one column per localized counter.
 */
namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device.Base
{
    using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
    using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
    using Selnevel.BRIDEMEX.MC.ManagerCore.Resource;
    using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
    using Selnevel.BRIDEMEX.MC.Node;
    using Selnevel.BRIDEMEX.MC.Node.DBModel;
    using Selnevel.BRIDEMEX.MC.Node.Model;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;

    public class CounterByDeviceTableSettingsBase : TableSettings<DeviceCounter, DeviceCounterEntity>
    {
        public CounterByDeviceTableSettingsBase(string Language) 
            : base(Language, "base")
        { }

        /// <summary>
        /// All of the work happens inside the lambda given to DataFrom, which receives the query
        /// and the NodeProvider to use.
        /// </summary>
        protected void BuildDataSource(string deviceType, Guid groupId, UserRegionDto userRegion = null)
        {
            DataFrom<NodeProvider>((query, provider) =>
            {
                var groupIdType = provider.GetTypeOf(groupId);

                if (!DeviceHelper.IsValidId(groupIdType))
                {
                    return new DeviceCounter[] { };
                }

                // A region passed in by the caller takes precedence over looking up the current
                // Username's regions.
                var uRegion = userRegion ?? provider.GetUserRegionInfo(Username);
                var regionFilter = RegionUtils.GetRegionFilter(uRegion);
                if (RegionUtils.IsFilterEmpty(regionFilter))
                {
                    return new DeviceCounter[] { };
                }

                // When the id names a region, the region is merged into the region filter and the
                // group id is cleared rather than passed on as a group.
                if (groupIdType == NodeProvider.TypeOfId.Region)
                {
                    if (!RegionUtils.RegionInUserRegions(groupId, uRegion, provider))
                    {
                        return new DeviceCounter[] { };
                    }

                    regionFilter = RegionUtils.MergeRegionFilter(regionFilter, new[] { groupId });
                    groupId = System.Guid.Empty;
                }
                // A null filter is passed on as null; otherwise the filter is wrapped in a
                // one-element array.
                return provider.GetDeviceLifeCounts(deviceType, groupId, query, regionFilter == null ? null : new[] { regionFilter });
            });
        }

        protected void BuildSettings(string Language, string deviceType, IDictionary<string, bool> options = null)
        {
            // The same out variable is reused by every TryGetValue check below.
            bool endorseResult;
            var Counters = CounterColumnL10N.GetLocalizedCounters(deviceType, Language);

            var columns = new List<ColumnSettings>()
            {
                 Column<string>(x => x.DeviceName, X("device.deviceName"), true, true, null, "deviceName", Query: Query<string>(counterEntity => counterEntity.Device.DeviceName))
            };

            // Default-on rule: serial is included when options is null, lacks "includeSerial", or
            // maps it to true. Only an explicit false omits it.
            if (options == null || !options.TryGetValue("includeSerial", out endorseResult) || endorseResult)
            {
                columns.Add(Column<string>(x => x.SerialNumber, X("device.serialNumber"), Query: Query<string>(counterEntity => counterEntity.Device.SerialNumber)));
            }

            columns.AddRange(new[]
            {
                Column<string>(x => x.ProductName, X("device.productName"), Query: Query<string>(counterEntity => counterEntity.Device.ProductName)),
                Column<string>(x => x.Manufacturer, X("device.manufacturer"), Query: Query<string>(counterEntity => counterEntity.Device.Manufacturer)),
            });

            if (options == null || !options.TryGetValue("includeIp", out endorseResult) || endorseResult)
            {
                // The IPv4 column queries the stored long value, while the IPv6 column queries a
                // string.
                columns.Add(Column<IPAddress>(x => x.IPv4Address, X("device.ipv4Address"), Query: Query<long>(counterEntity => counterEntity.Device.IPv4Address)));                              
                columns.Add(Column<IPAddress>(x => x.IPv6Address, X("device.ipv6Address"), Query: Query<string>(counterEntity => counterEntity.Device.IPv6Address)));                
            }

            // Default-off rule: hostname, and MAC below, appear only when the option is present
            // and true.
            if (options != null && options.TryGetValue("includeHost", out endorseResult) && endorseResult) 
            {
                columns.Add(Column<string>(x => x.Hostname, X("device.hostname")));
            }

            if (options != null && options.TryGetValue("includeMac", out endorseResult) && endorseResult)
            {
                columns.Add(Column<PhysicalAddress>(x => x.PhysicalAddress, X("device.macAddress")));
            }

            // Adds one nullable long column per localized counter. Each column reads Counts at the
            // counter's Index and queries a field named "C" plus a two-digit index, so Index 3
            // becomes "C03".
            columns = Counters.Aggregate(columns, (list, x) =>
            {
                list.Add(Column<long?>(model => model.Counts.ElementAt(x.Index), x.Value, Query: Query(string.Format("C{0:D2}", x.Index))));
                return list;
            });

            // Columns are registered in the order they were added above.
            Table(columns.ToArray());
        }
    }
}
