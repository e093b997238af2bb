/*
 * Builds a report table of printer applications per device, limited to a group or a single device
 * and to the current user's regions. The constructor declares every column. A derived class then
 * calls one of the BuildDataSource overloads. That call registers a NodeProvider query with
 * DataFrom and then removes optional columns based on the options dictionary. Rows are fetched
 * inside the lambda given to DataFrom, which applies the device-type and region checks before
 * querying.
 */
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Web;

using G10N = Selnevel.BRIDEMEX.MC.Commons.G10NUtils.L10N;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models.Base
{
    public class PrinterApplicationDeviceReportTableSettingsBase : TableSettings<MC.Plugin.PrinterPlugin.Manager.Scanner.Model.Application>
    {
        /// <summary>
        /// Passes no region override and no options, so the region comes from Username and the
        /// hostname and MAC columns are removed.
        /// </summary>
        protected void BuildDataSource(Guid groupId)
        {
            this.BuildDataSource(groupId, null, null);
        }
        /// <summary>
        /// Uses the caller's region but passes no options, so the hostname and MAC columns are
        /// still removed.
        /// </summary>
        protected void BuildDataSource(Guid groupId, UserRegionDto userRegion)
        {
            this.BuildDataSource(groupId, userRegion, null);
        }
        protected void BuildDataSource(Guid groupId, UserRegionDto userRegion, IDictionary<string, bool> options)
        {
            // The lambda returns an empty array without querying when groupId does not resolve to
            // a valid type, when the region filter is empty, or when a single device lies outside
            // the user's regions.
            this.DataFrom<NodeProvider>((query, provider) =>
            {
                var typeOf = provider.GetTypeOf(groupId);
                if (!DeviceHelper.IsValidId(typeOf))
                {
                    return Array.Empty<MC.Plugin.PrinterPlugin.Manager.Scanner.Model.Application>();
                }
                // An explicit userRegion takes precedence over the region looked up for the
                // current Username.
                var myRegion = userRegion ?? provider.GetUserRegionInfo(this.Username);
                var regionFilter = RegionUtils.GetRegionFilter(myRegion);
                if (RegionUtils.IsFilterEmpty(regionFilter))
                {
                    return Array.Empty<MC.Plugin.PrinterPlugin.Manager.Scanner.Model.Application>();
                }
                // For a single device, its id is merged into the region filter and groupId is
                // reset to Guid.Empty. The provider is then scoped by the filter instead of a
                // group. For example, device D inside the user's regions is queried as Guid.Empty
                // with a filter combining the regions and D.
                if (typeOf == NodeProvider.TypeOfId.Device)
                {
                    if (!RegionUtils.RegionInUserRegions(groupId, myRegion, provider))
                    {
                        return Array.Empty<MC.Plugin.PrinterPlugin.Manager.Scanner.Model.Application>();
                    }
                    regionFilter = RegionUtils.MergeRegionFilter(regionFilter, new[] { groupId });
                    groupId = Guid.Empty;
                }
                // A null filter is passed as null rather than as an array holding null, and ToList
                // materializes the rows.
                return provider.GetDevicesByResource<MC.Plugin.PrinterPlugin.Manager.Scanner.Model.Application>(query, groupId, regionFilter == null ? null : new[]
                {
                    regionFilter
                }).ToList();
            }, "");

            // The IP and serial columns are opt-out: they stay unless the key is present with the
            // value false.
            if (options != null && options.TryGetValue("includeIp", out var includeIp) && includeIp == false)
            {
                var item = this.ColumnSettings.Find(c => c.Id == "ipv4Address");
                this.ColumnSettings.Remove(item);
            }

            if (options != null && options.TryGetValue("includeSerial", out var includeSerial) && includeSerial == false)
            {
                var item = this.ColumnSettings.Find(c => c.Id == "serialNumber");
                this.ColumnSettings.Remove(item);
            }

            // The hostname and MAC columns are opt-in: a null dictionary, a missing key or a false
            // value removes them. For example, options {"includeMac": true} keeps the MAC column
            // but drops the hostname column.
            if (options == null || !options.TryGetValue("includeHost", out var includeHost) || includeHost == false)
            {
                var item = this.ColumnSettings.Find(c => c.Id == "hostname");
                this.ColumnSettings.Remove(item);
            }

            if (options == null || !options.TryGetValue("includeMac", out var includeMac) || includeMac == false)
            {
                var item = this.ColumnSettings.Find(c => c.Id == "macAddress");
                this.ColumnSettings.Remove(item);
            }
        }
        /// <summary>
        /// The string ids such as "ipv4Address", "serialNumber", "hostname" and "macAddress" are
        /// the values BuildDataSource matches when it removes columns, so renaming them here
        /// changes that behaviour. The status and license status columns turn their integers into
        /// localized text by appending the value to a resource key. The required-license column
        /// maps 0 to "notrequired" and any other value to "required".
        /// </summary>
        public PrinterApplicationDeviceReportTableSettingsBase(string language) : base(language, "printer")
        {
            this.Table(
              this.Column<Guid>(application => application.DeviceId, this.X("report.device.deviceId", null), false, false, null, null, null, null, true),
              this.Column<string>(application => application.Device.DeviceName, this.X("report.device.deviceName", null), true, true, null, "deviceName", this.Query("Device.DeviceName"), null, true),
              this.Column<string>(application => application.Device.SerialNumber, this.X("report.device.serialNumber", null), false, true, null, "serialNumber", this.Query("Device.SerialNumber"), null, true),
              this.Column<string>(application => application.Device.ProductName, this.X("report.device.productName", null), false, true, null, null, this.Query("Device.ProductName"), null, true),
              this.Column<IPAddress>(application => application.Device.IPv4Address, this.X("report.device.ipv4Address", null), false, true, null, "ipv4Address", this.Query("Device.IPv4Address"), null, true),
              this.Column<string>(application => application.Device.Hostname, this.X("report.device.hostname", null), false, true, null, "hostname", null, null, true),
              this.Column<PhysicalAddress>(application => application.Device.PhysicalAddress, this.X("report.device.macAddress", null), false, true, null, "macAddress", null, null, true),
              this.Column<string>(application => application.Name, this.X("printer.application.name", null), false, true, null, null, this.Query(MC.Plugin.PrinterPlugin.Manager.Scanner.Model.Application.ToResColumnName(nameof(MC.Plugin.PrinterPlugin.Manager.Scanner.Model.Application.Name))), null, true),
              this.Column<int>(application => application.ApplicationStatus, this.X("printer.application.status", null), false, true, null, "status", this.Query(MC.Plugin.PrinterPlugin.Manager.Scanner.Model.Application.ToResColumnName(nameof(MC.Plugin.PrinterPlugin.Manager.Scanner.Model.Application.ApplicationStatus))), appStatus => G10N.X("printer", "printer.details.application.status." + appStatus.ToString(), language), true),
              this.Column<int>(application => application.LicenseStatus, this.X("printer.application.license.status", null), false, true, null, "licenseStatus", this.Query(MC.Plugin.PrinterPlugin.Manager.Scanner.Model.Application.ToResColumnName(nameof(MC.Plugin.PrinterPlugin.Manager.Scanner.Model.Application.LicenseStatus))), licStatus => G10N.X("printer", "printer.details.application.license.status." + licStatus.ToString(), language), true),
              this.Column<string>(application => application.Expiration, this.X("printer.application.license.expiration", null), false, true, null, "licenseExpiration", this.Query(MC.Plugin.PrinterPlugin.Manager.Scanner.Model.Application.ToResColumnName(nameof(MC.Plugin.PrinterPlugin.Manager.Scanner.Model.Application.Expiration))), null, true),
              this.Column<int>(application => application.Reqd, this.X("printer.application.license.reqd", null), false, true, null, "licenseReqd", this.Query(MC.Plugin.PrinterPlugin.Manager.Scanner.Model.Application.ToResColumnName(nameof(MC.Plugin.PrinterPlugin.Manager.Scanner.Model.Application.Reqd))), reqd => G10N.X("printer", "printer.details.application.license." + (reqd == 0 ? "notrequired" : "required"), language), true),
              this.Column<string>(application => application.Version, this.X("printer.application.version", null), false, true, null, "version", null, null, true),
              this.Column<string>(application => application.Id, this.X("printer.application.id", null), false, true, null, "id", this.Query(MC.Plugin.PrinterPlugin.Manager.Scanner.Model.Application.ToResColumnName("Id")), null, true)
            );
        }
    }
}
