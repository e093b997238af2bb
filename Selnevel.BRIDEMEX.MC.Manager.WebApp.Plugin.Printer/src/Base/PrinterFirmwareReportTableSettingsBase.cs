/*
 * Builds a printer firmware report table: the constructor lays out device columns and then
 * firmware columns, and BuildDataSource wires a region-filtered query and trims optional columns.
 * The firmware at IndexOfMainFirmwareVersion is always the first firmware column, and the other
 * firmware indices follow in ascending order. The query callback resolves what kind of id it was
 * given and checks the user's region before calling the provider. It returns an empty result when
 * the id type is invalid, the region filter is empty, or a device lies outside the user's regions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models.Base
{
    public class PrinterFirmwareReportTableSettingsBase : TableSettings<PrinterFirmwareReport>
    {
        /// <summary>
        /// Zero-based position in Firmwares of the firmware shown first; its label key adds one, so
        /// 3 yields "report.firmware.summary.type.4".
        /// </summary>
        private const int IndexOfMainFirmwareVersion = 3;

        protected void BuildDataSource(Guid groupId)
        {
            // Passing null for the region makes the callback look it up for Username. Passing null
            // for options drops the hostname and MAC columns but keeps serial and IP.
            BuildDataSource(groupId, null, null);
        }

        protected void BuildDataSource(Guid groupId, UserRegionDto userRegion)
        {
            BuildDataSource(groupId, userRegion, null);
        }

        protected void BuildDataSource(
            Guid groupId, 
            UserRegionDto userRegion,
            IDictionary<string, bool> options)
        {
            DataFrom<PrinterFirmwareProvider>((query, provider) =>
            {
                Filter regionFilter = null;
                var queryGroupId = groupId;

                using (var np = new NodeProvider())
                {
                    var typeOfId = np.GetTypeOf(groupId);

                    if (!DeviceHelper.IsValidId(typeOfId))
                    {
                        return Array.Empty<PrinterFirmwareReport>();
                    }

                    // An explicitly supplied region takes precedence over the lookup by Username.
                    var region = userRegion ?? np.GetUserRegionInfo(Username);

                    regionFilter = RegionUtils.GetRegionFilter(region);

                    if (RegionUtils.IsFilterEmpty(regionFilter))
                    {
                        return Array.Empty<PrinterFirmwareReport>();
                    }
                    
                    // For a single device, the device id is merged into the region filter. The
                    // provider is then queried with Guid.Empty rather than the device id, so the
                    // device is selected through the filter alone.
                    if (typeOfId == NodeProvider.TypeOfId.Device)
                    {
                        if (!RegionUtils.RegionInUserRegions(groupId, region, np))
                        {
                            return Array.Empty<PrinterFirmwareReport>();
                        }

                        regionFilter = RegionUtils.MergeRegionFilter(regionFilter, new[] { groupId });
                        queryGroupId = Guid.Empty;
                    }
                }

                // The filter, when present, is passed as a one-element array; otherwise null is
                // passed.
                return provider.GetPrintersFirmwares(query, queryGroupId, regionFilter == null ? null : new[] { regionFilter });
            }, "");

            bool includeOption;

            // Serial and IP columns are opt-out: they are removed only when their key is present
            // and false.
            if (options != null && options.TryGetValue("includeSerial", out includeOption) && !includeOption)
            {
                var remove = ColumnSettings.Find(c => c.Id == "serialNumber");
                ColumnSettings.Remove(remove);
            }

            if (options != null && options.TryGetValue("includeIp", out includeOption) && !includeOption)
            {
                var remove = ColumnSettings.Find(c => c.Id == "ipv4Address");
                ColumnSettings.Remove(remove);
            }

            // Hostname and MAC columns are opt-in: they are removed unless their key is present
            // and true. For example, options {"includeHost": true} keep hostname, serial and IP
            // and drop MAC.
            if (options == null || !options.TryGetValue("includeHost", out includeOption) || !includeOption)
            {
                var remove = ColumnSettings.Find(c => c.Id == "hostname");
                ColumnSettings.Remove(remove);
            }

            if (options == null || !options.TryGetValue("includeMac", out includeOption) || !includeOption)
            {
                var remove = ColumnSettings.Find(c => c.Id == "macAddress");
                ColumnSettings.Remove(remove);
            }
        }

        public PrinterFirmwareReportTableSettingsBase(string language) 
            : base(language, "printer")
        {
            var columnSettings = new List<ColumnSettings>
            {
                Column(
                    printerfirmware => printerfirmware.DeviceId,
                    X("report.device.deviceId"),
                    false,
                    false
                ),
                Column(
                    printerfirmware => printerfirmware.DeviceName,
                    X("report.device.deviceName"),
                    sortable: true,
                    Id: "deviceName",
                    Query: Query("DeviceName")
                ),
                Column(
                    printerfirmware => printerfirmware.SerialNumber,
                    X("report.device.serialNumber"),
                    false,
                    Id: "serialNumber",
                    Query: Query("SerialNumber")
                ),
                Column(
                    printerfirmware => printerfirmware.ProductName,
                    X("report.device.productName"),    
                    Query: Query("ProductName")
                ),
                Column(
                    printerfirmware => printerfirmware.Manufacturer,
                    X("report.device.manufacturer"),    
                    Query: Query("Manufacturer")
                ),
                Column(
                    printerfirmware => printerfirmware.IPv4Address,
                    X("report.device.ipv4Address"),
                    Id: "ipv4Address",
                    Query: Query("IPv4Address")
                ),
                Column(
                    printerfirmware => printerfirmware.Hostname,
                    X("report.device.hostname"),
                    Id: "hostname"
                ),
                Column(
                    printerfirmware => printerfirmware.MacAddress,
                    X("report.device.macAddress"),
                    Id: "macAddress"
                )
            };

            // The main firmware column is added before the loop so that it precedes the other
            // firmware columns in the table.
            var printerFirmwareColumnSettings = new List<ColumnSettings>
            {
                Column(
                    printerFirmware => printerFirmware.Firmwares.ElementAt(IndexOfMainFirmwareVersion),
                    X($"report.firmware.summary.type.{IndexOfMainFirmwareVersion + 1}")
                )
            };

            // Indices are added in ascending order, skipping the main one. A count of 5 would give
            // firmware columns for indices 3, 0, 1, 2, 4.
            for (var index = 0; index < PrinterFirmwareReport.FIRMWARE_TYPE_COUNTS; ++index)
            {
                if (index == IndexOfMainFirmwareVersion)
                {
                    continue;
                }

                printerFirmwareColumnSettings.Add(
                    Column(
                        CreateQueryKeyLambda(index),
                        X($"report.firmware.summary.type.{index + 1}")
                    )
                );
            }

            // Device columns come first, then the firmware columns in the order built above.
            columnSettings.AddRange(printerFirmwareColumnSettings);
            Table(columnSettings.ToArray());
        }

        /// <summary>
        /// A C# for loop shares one index variable across iterations. Building the lambda here
        /// captures a per-call copy of the value, so each column reads its own firmware position
        /// rather than the loop's final value.
        /// </summary>
        private static Expression<Func<PrinterFirmwareReport, string>> CreateQueryKeyLambda(int index)
        {
            return entity => entity.Firmwares.ElementAt(index);
        }
    }
}
