using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDam.Models
{
    /// <summary>
    /// Stored applications paired with a licence status that is computed in memory, not stored on
    /// the entity.
    /// </summary>
    public class ApplicationTableSettings : TableSettings<ApplicationWithCaution, ApplicationEntity>
    {
        public Func<Query, PrinterDamProvider, IEnumerable<ApplicationWithCaution>> GetDatFun { get; set; }

        public ApplicationTableSettings(string language) : base(language, "dam")
        {
            // Kept as a property so derived tables can reuse the same loading logic.
            GetDatFun = (query, provider) =>
            {
                // Get license NApp pairs
                using (StorageProvider storageProvider = new StorageProvider())
                {
                    // Caution does not exist in storage, so a sort on it cannot be pushed down to
                    // the query.
                    bool hasSortByQuery = query?.Sort?.Name == nameof(ApplicationWithCaution.Caution);
                    // Licences are loaded once and materialised, so the per-application lookups
                    // below do not hit storage again.
                    var licensesForApp = provider.GetLicenseWithApp(storageProvider, null, language).ToList();

                    // When sorting by caution only the query's filters go to the provider; the sort
                    // and the paging run on the rows below, once their caution is known.
                    var applicationWithStatuss = provider.GetApplications(hasSortByQuery ? new Query(query.Filters?.ToList()) { Selectors = query.Selectors } : query).Select(app =>
                    {
                        var matchLicenses = licensesForApp.Where(l => l.ApplicationId == app.Id);
                        var releaseLicenses = matchLicenses.Where(l => l.Active);

                        // No licence for the application gives RelatedLicenseNotFound, licences that are all
                        // inactive give ActiveLicenseNotFound, and any active one gives None.
                        return new ApplicationWithCaution()
                        {
                            Application = app,
                            Caution = (!matchLicenses.Any()) ? ApplicationWithCaution.CautionType.RelatedLicenseNotFound
                                      : (!releaseLicenses.Any()) ? ApplicationWithCaution.CautionType.ActiveLicenseNotFound
                                      : ApplicationWithCaution.CautionType.None,
                            LogicalPath = app.GetLogicalPath()
                        };
                    });

                    if (hasSortByQuery)
                    {
                        // The provider has applied the filters; clearing them leaves the caution sort
                        // (by the enum's declared values) and the paging, and the query counts the
                        // filtered rows for the table.
                        query.Filters?.Clear();
                        applicationWithStatuss = applicationWithStatuss.ToList().AsQueryable().ExecuteQuery(query);
                    }
                    // Materialised before the using block ends, since the lazy select would
                    // otherwise run after storageProvider is disposed.
                    return applicationWithStatuss.ToList();
                }
            };
            DataFrom<PrinterDamProvider>(GetDatFun);
            // The download and delete columns are Clickable so the client can show a button in
            // place of the file name or id.
            Table(Column(appWithCaution => appWithCaution.Application.Name, X("application.name"), Id: "applicationName", Query: Query<string>(ApplicationEntity => ApplicationEntity.Name)),
                    Column(appWithCaution => appWithCaution.Application.Id, X("application.id"), Query: Query<Guid>(ApplicationEntity => ApplicationEntity.ApplicationId)),
                    Column(appWithCaution => appWithCaution.Caution, X("application.status"), Id: "caution",
                                                                   Query: Query(nameof(ApplicationWithCaution.Caution))),
                    Column(appWithCaution => appWithCaution.Application.Type, X("application.type"), Id: "applicationType",
                               Query: Query<string>(ApplicationEntity => ApplicationEntity.Type) as QuerySettings),
                    Column(appWithCaution => appWithCaution.Application.Vendor, X("application.vendor"), Query: Query<string>(ApplicationEntity => ApplicationEntity.Vendor)),
                    Column(appWithCaution => appWithCaution.Application.Version, X("application.version")),
                    Column(appWithCaution => appWithCaution.Application.FileName, X("application.filename"), Clickable: true, Query: Query<string>(ApplicationEntity => ApplicationEntity.FileName), Id: "downloadApplication"),
                    Column(appWithCaution => appWithCaution.Application.Id, X("application.delete"), Clickable: true, Id: "deleteBtn")
                    );
        }
    }
}
