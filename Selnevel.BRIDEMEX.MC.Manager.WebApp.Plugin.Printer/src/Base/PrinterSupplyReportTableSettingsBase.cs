/*
 * Builds a localized table of device supply reports. The constructor declares every column with
 * its header, sort query and display formatting. Subclasses then call BuildDataSource, which
 * registers a NodeProvider query limited to the user's region and removes optional columns from
 * ColumnSettings. Column removal depends on the constructor having filled ColumnSettings first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models.Base
{
    /// <summary>
    /// Base for supply report tables. Subclasses choose the group or device and the supply type
    /// passed to BuildDataSource.
    /// </summary>
    public class PrinterSupplyReportTableSettingsBase : TableSettings<DeviceSupplyReport>
    {
        /// <summary>
        /// Passing a null region makes the query look up the current user's region through the
        /// provider.
        /// </summary>
        protected void BuildDataSource(Guid groupId, string type)
        {
            BuildDataSource(groupId, type, null);
        }

        /// <summary>
        /// Passing null options keeps the IP and serial columns and drops the hostname and MAC
        /// columns.
        /// </summary>
        protected void BuildDataSource(Guid groupId, string type, UserRegionDto userRegion)
        {
            BuildDataSource(groupId, type, userRegion, null);
        }

        protected void BuildDataSource(Guid groupId, string type, UserRegionDto userRegion, IDictionary<string, bool> options)
        {
            // Each rejected case returns an empty array rather than throwing, so the table shows
            // no rows.
            DataFrom<NodeProvider>((query, provider) =>
            {
                var typeId = provider.GetTypeOf(groupId);
                // An id the provider does not recognise as a valid type yields no rows.
                if (!DeviceHelper.IsValidId(typeId))
                {
                    return new DeviceSupplyReport[]{};
                }
                
                // An explicitly supplied region takes precedence over the one looked up by
                // Username.
                var region = userRegion ?? provider.GetUserRegionInfo(Username);
                var regionFilter = RegionUtils.GetRegionFilter(region);
                // An empty filter means the user is assigned no region, so nothing may be listed.
                if (RegionUtils.IsFilterEmpty(regionFilter))
                {
                    return new DeviceSupplyReport[]{};
                }

                // A single device is first checked against the user's regions. Its id is then
                // merged into the filter, and groupId is cleared to Guid.Empty, so the device is
                // selected through the filter instead of the group argument.
                if (typeId == NodeProvider.TypeOfId.Device)
                {
                    if(!RegionUtils.RegionInUserRegions(groupId, region, provider))
                    {
                        return new DeviceSupplyReport[]{};
                    }
                    regionFilter = RegionUtils.MergeRegionFilter(regionFilter, new[]{groupId});
                    groupId = Guid.Empty;
                }

                // A null filter is passed as null rather than as a one-element array.
                return provider.GetDeviceYields(query, groupId, type, regionFilter == null ? null : new[]{regionFilter}).ToList();
            }, "");

            bool value;
            // The options use two defaults. IP and serial columns are kept unless their option is
            // explicitly false. Hostname and MAC columns are dropped unless their option is
            // explicitly true. For example, options containing only includeMac=true keep the IP,
            // serial and MAC columns and drop hostname.
            if (options != null && options.TryGetValue("includeIp", out value) && !value)
            {
                var ipv4AddressCol = ColumnSettings.Find(c => c.Id == "ipv4Address");
                ColumnSettings.Remove(ipv4AddressCol);
            }
            if (options != null && options.TryGetValue("includeSerial", out value) && !value)
            {
                var serialNumberCol = ColumnSettings.Find(c => c.Id == "serialNumber");
                ColumnSettings.Remove(serialNumberCol);
            }
            if (options == null || !options.TryGetValue("includeHost", out value) || !value)
            {
                var hostnameCol = ColumnSettings.Find(c => c.Id == "hostname");
                ColumnSettings.Remove(hostnameCol);
            }
            if (options == null || !options.TryGetValue("includeMac", out value) || !value)
            {
                var macAddressCol = ColumnSettings.Find(c => c.Id == "macAddress");
                ColumnSettings.Remove(macAddressCol);
            }
        }

        /// <summary>
        /// The language drives both the header texts from X and the value translations from L10N.X.
        /// </summary>
        public PrinterSupplyReportTableSettingsBase(string language) : base(language, "printer")
        {
            // Negative values act as codes in the formatters. PerMille shows blank when negative
            // and is otherwise divided by ten. Level codes -1, -2 and -3 are shown through
            // report.supply.supplylevel.{n} keys, other negatives are blank, and all other values
            // are printed as they are. Max codes -1 and -2 are translated, positive values are
            // printed, and zero or other negatives are blank. Type and IsConsumed are shown as
            // translated keys.
            Table(
                Column((DeviceSupplyReport devicesupply) => devicesupply.DeviceId, X("report.device.deviceId"), false, false),
                Column((DeviceSupplyReport devicesupply) => devicesupply.DeviceName, X("report.device.deviceName"), true, true, null, "deviceName", Query("DeviceName", true)),
                Column((DeviceSupplyReport devicesupply) => devicesupply.SerialNumber, X("report.device.serialNumber"), false, true, null, "serialNumber", Query("SerialNumber", true)),
                Column((DeviceSupplyReport devicesupply) => devicesupply.ProductName, X("report.device.productName"), false, true, null, null, Query("ProductName", true)),
                Column((DeviceSupplyReport devicesupply) => devicesupply.Manufacturer, X("report.device.manufacturer"), false, true, null, null, Query("Manufacturer", true)),
                Column((DeviceSupplyReport devicesupply) => devicesupply.IPv4Address, X("report.device.ipv4Address"), false, true, null, "ipv4Address", Query("IPv4Long", true)),
                Column((DeviceSupplyReport devicesupply) => devicesupply.Hostname, X("report.device.hostname"), false, true, null, "hostname"),
                Column((DeviceSupplyReport devicesupply) => devicesupply.MacAddress, X("report.device.macAddress"), false, true, null, "macAddress"),
                Column((DeviceSupplyReport devicesupply) => devicesupply.Type, X("report.supply.column.type"), false, true, null, "type", Query("Type", true), t => L10N.X("printer", "report.supply.type." + t, language)),
                Column((DeviceSupplyReport devicesupply) => devicesupply.Name, X("report.supply.column.name"), false, true, null, null, Query("Name", true)),
                Column((DeviceSupplyReport devicesupply) => devicesupply.PerMille, X("report.supply.column.permille"), false, true, null, "permille", Query("PerMille", true), level => level < 0 ? "" : (level / 10).ToString()),
                Column((DeviceSupplyReport devicesupply) => devicesupply.Level, X("report.supply.column.level"), false, true, null, "level", Query("Level", true), level => (level != -1 && level != -2 && level != -3) ? (level < 0) ? "" : level.ToString() : X(String.Format("report.supply.supplylevel.{0}", level))),
                Column((DeviceSupplyReport devicesupply) => devicesupply.Max, X("report.supply.column.max"), false, true, null, "max", Query("Max", true), mx => (mx != -1 && mx != -2) ? mx > 0 ? mx.ToString() : "" : X(String.Format("prtMarkerSuppliesMaxCapacity.{0}", mx))),
                Column((DeviceSupplyReport devicesupply) => devicesupply.IsConsumed, X("report.supply.column.isconsumed"), false, true, null, "isconsumed", Query("IsConsumed", true), consumed => L10N.X("printer", "report.supply.isconsumed." + (consumed ? "yes" : "no"), language)),
                Column((DeviceSupplyReport devicesupply) => devicesupply.lastModified, X("report.supply.column.at"), false, true, null, "lastModified", Query("LastModified", true))
            );

        }
    }
}
