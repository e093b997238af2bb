/*
 * Sets up the "dam" table of uninstalled-license summaries, limited to the regions of the current
 * user. The data delegate looks up the user's region info through a NodeProvider and adds a region
 * condition on "Device.RegionId" to the incoming query. It then passes the query to
 * PrinterDamProvider.GetUninstalledLicenses. If the user's region filter is empty, it returns no
 * rows at all rather than an unfiltered list. The columns bind summary properties to headers, and
 * some also bind entity fields for querying.
 */
using System.Collections.Generic;
using System.Linq;

using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDam.Models
{
    public class UninstalledLicenseTableSettings : TableSettings<UninstalledLicensesSummary, UninstalledLicenseEntity>
    {
        public UninstalledLicenseTableSettings(string language) : base(language, "dam")
        {
            // The delegate receives the table query and the provider, and may replace the query
            // before the call. The NodeProvider is used only for the region lookup and is disposed
            // before the license query runs.
            DataFrom<PrinterDamProvider>((query, provider) =>
            {
                using (var queryProvider = new NodeProvider())
                {
                    // The region info is looked up by this.Username, so the rows depend on which
                    // user the settings were built for.
                    var regionInfo = queryProvider.GetUserRegionInfo(this.Username);
                    // An empty region filter means the user has no regions to see. In that case
                    // the branch below returns an empty array, so the provider is never called.
                    if (!RegionUtils.IsFilterEmpty(RegionUtils.GetRegionFilter(regionInfo)))
                    {
                        // The query is replaced by a copy with a condition on the entity path
                        // "Device.RegionId" built from the user's region info.
                        query = RegionUtils.SetRegionFilter(query, regionInfo, "Device.RegionId");
                    }
                    else
                    {
                        // The empty result lets the table render with zero rows.
                        return new UninstalledLicensesSummary[] { };
                    }
                }

                // This call runs only when the region condition was added above.
                return provider.GetUninstalledLicenses(query);
            }, string.Empty);
            
            // The transfer and delete columns reuse ApplicationId and ApplicationName as row
            // values for the buttons; their Id tells the client to draw a button.
            Table(
                Column(
                UninstalledLicensesSummary => UninstalledLicensesSummary.ApplicationName,
                X("uninstalledlicenses-summary.name"),
                Query: Query(t => t.ApplicationName)),
                Column(
                UninstalledLicensesSummary => UninstalledLicensesSummary.Type,
                X("uninstalledlicenses-summary.type"),
                Query: Query(t => t.Type),
                Id: "applicationType"),
                Column(
                UninstalledLicensesSummary => UninstalledLicensesSummary.ApplicationVersion,
                X("uninstalledlicenses-summary.version")),
                Column(
                UninstalledLicensesSummary => UninstalledLicensesSummary.ApplicationId,
                X("uninstalledlicenses-summary.id"),
                Query: Query(t => t.ApplicationId)),
                Column(
                UninstalledLicensesSummary => UninstalledLicensesSummary.Count,
                X("uninstalledlicenses-summary.count"),
                sortable: true,
                Id: "devicesCount"),
                Column(
                UninstalledLicensesSummary => UninstalledLicensesSummary.ApplicationId,
                X("uninstalledlicenses-summary.transfer"),
                sortable: true,
                Id: "transferButton"),
                Column(
                UninstalledLicensesSummary => UninstalledLicensesSummary.ApplicationName,
                X("uninstalledlicenses-summary.delete"),
                sortable: true,
                Id: "deleteButton"));
        }

        /// <summary>
        /// Repeats the delegate's steps as a named method: region lookup, the empty-filter check
        /// that returns no rows, then GetUninstalledLicenses with the region-restricted query.
        /// </summary>
        private IEnumerable<UninstalledLicensesSummary> GetData(Query query, PrinterDamProvider provider)
        {
            using (var queryProvider = new NodeProvider())
            {
                var regionInfo = queryProvider.GetUserRegionInfo(this.Username);
                if (!RegionUtils.IsFilterEmpty(RegionUtils.GetRegionFilter(regionInfo)))
                {
                    query = RegionUtils.SetRegionFilter(query, regionInfo, "Device.RegionId");
                }
                else
                {
                    return new UninstalledLicensesSummary[] { };
                }
            }

            return provider.GetUninstalledLicenses(query);
        }
    }
}
