/*
 * Defines the table for choosing installed printer applications in an uninstall task. Its data
 * delegate first builds a region filter for the current user through NodeProvider and RegionUtils,
 * then asks the PrinterProvider for installed applications under that filter. If the filter is
 * empty, the delegate returns no rows without querying. The table shows five columns: name, type,
 * version, id and installed count.
 */
using System;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDam.Models
{
    /// <summary>Application uninstall task table settings.</summary>
    /// <seealso cref="TableSettings{TModel}"/>
    public class ApplicationUninstallTaskTableSettings : TableSettings<PrinterApplication>
    {
        /// <summary>Initializes a new instance of the <see cref="ApplicationUninstallTaskTableSettings"/> class.</summary>
        /// <param name="language">The language.</param>
        public ApplicationUninstallTaskTableSettings(string language) : base(language, "dam")
        {
            // The delegate gets the table query and a PrinterProvider and returns the rows to
            // show. It runs the region lookup each time the data is loaded.
            DataFrom<PrinterProvider>((query, provider) =>
            {
                Filter regionFilter;
                // The NodeProvider is disposed when the using block ends. Only the filter built
                // from it is used after that.
                using (var nodeProvider = new NodeProvider())
                {
                    var userRegion = nodeProvider.GetUserRegionInfo(Username);
                    regionFilter = RegionUtils.GetRegionFilter(userRegion);
                    // If RegionUtils reports the filter as empty, the delegate returns an empty
                    // array at once, and the provider is never queried.
                    if (RegionUtils.IsFilterEmpty(regionFilter)) return Array.Empty<PrinterApplication>();
                }
                // This line is reached only when IsFilterEmpty returned false. A null filter is
                // then passed on as a null filter list, not as a one-element array holding null.
                if (regionFilter == null)
                    return provider.GetInstalledApplication(query, null);
                // Any other filter is wrapped in a one-element array.
                return provider.GetInstalledApplication(query, new[] { regionFilter });
            }, "");
            // Name, AppType, Id and InstalledCount each attach a Query named after their property.
            // Version attaches none.
            Table(
                Column<string>(app => app.Name, X("application.name"), false, true, null, "applicationName", Query("Name", true)),
                Column<ApplicationType>(app => app.AppType, X("application.type"), false, true, null, "applicationType", Query("AppType", true)),
                Column(app => app.Version, X("application.version"), false, true),
                Column(app => app.Id, X("application.id"), false, true, null, null, Query("Id", true)),
                Column(app => app.InstalledCount, X("application.number"), false, true, null, null, Query("InstalledCount", true))
            );
        }
    }
}
