/*
 * Builds a report table of installed printer applications, showing name, type, version, id and
 * installed count, limited to the user's regions. BuildDataSource registers a PrinterProvider
 * query. Its lambda builds a region filter with a short-lived NodeProvider and passes that filter
 * to GetInstalledApplication.
 */
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.Model;

using System;
using System.Collections.Generic;

using G10N = Selnevel.BRIDEMEX.MC.Commons.G10NUtils.L10N;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models.Base
{
    public class PrinterApplicationReportTableSettingsBase : TableSettings<PrinterApplication>
    {
        /// <summary>
        /// When userRegion is null, the region is looked up for the current Username through
        /// NodeProvider.
        /// </summary>
        protected void BuildDataSource(UserRegionDto userRegion = null)
        {
            this.DataFrom<PrinterProvider>((query, provider) =>
            {
                ICollection<Commons.DbUtils.Filter> filters = null;
                // The NodeProvider is needed only for the region lookup, and the using block
                // disposes it before the installed-application query runs.
                using (var nodeProvider = new NodeProvider())
                {
                    var regionFilter = RegionUtils.GetRegionFilter(userRegion ?? nodeProvider.GetUserRegionInfo(this.Username));
                    // An empty region filter yields no rows, and the provider is not queried.
                    if (RegionUtils.IsFilterEmpty(regionFilter))
                    {
                        return Array.Empty<PrinterApplication>();
                    }
                    // A null region filter becomes a null filter list rather than a list holding
                    // null.
                    filters = regionFilter == null ? null : new List<Commons.DbUtils.Filter>
                    {
                        regionFilter
                    };
                }
                return provider.GetInstalledApplication(query, filters);
            }, "");
        }
        /// <summary>
        /// The type column localizes the enum from the "dam" resource set by appending its
        /// lowercased name to a category key. The count column is the only one with its third
        /// argument set to true.
        /// </summary>
        public PrinterApplicationReportTableSettingsBase(string language) : base(language, "printer")
        {
            this.Table(
              this.Column<string>(app => app.Name, this.X("printer.application.name", null), false, true, null, "name", this.Query(nameof(PrinterApplication.Name))),
              this.Column<ApplicationType>(app => app.AppType, this.X("printer.application.type", null), false, true, null, "type", this.Query(nameof(PrinterApplication.AppType)), appType => G10N.X("dam", "applications.component.application.category." + appType.ToString().ToLowerInvariant(), language)),
              this.Column<string>(app => app.Version, this.X("printer.application.version", null), false, true, null, "version", null),
              this.Column<string>(app => app.Id, this.X("printer.application.id", null), false, true, null, "id", this.Query(nameof(PrinterApplication.Id))),
              this.Column<int>(app => app.InstalledCount, this.X("printer.application.number", null), true, true, null, "count", this.Query(nameof(PrinterApplication.InstalledCount)))
            );
        }
    }
}
