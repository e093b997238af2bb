/*
 * Builds the application table for an install task, in the given language, with each application's
 * licence caution. It extends ApplicationTableSettings, whose constructor runs first and sets the
 * loader. This constructor then registers that loader and lays out six columns, leaving out the
 * id, download and delete columns.
 */
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model;
using System;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDam.Models
{
    public class ApplicationInstallTaskTableSettings : ApplicationTableSettings
    {
        public ApplicationInstallTaskTableSettings(string language) : base(language)
        {
            // This registers the base's loader, which joins licences to applications and sorts by
            // caution in memory.
            DataFrom<PrinterDamProvider>(GetDatFun);
            // Caution is queried by property name, not by an entity field, since it is computed
            // per row; version has no Query.
            Table(Column(appWithCaution => appWithCaution.Caution, X("application.status"), Id: "caution",
                                                                  Query: Query(nameof(ApplicationWithCaution.Caution))),
                    Column(appWithCaution => appWithCaution.Application.Name, X("application.name"), Id: "applicationName", Query: Query<string>(ApplicationEntity => ApplicationEntity.Name)),
                    Column(appWithCaution => appWithCaution.Application.Type, X("application.type"), Id: "applicationType",
                               Query: Query<string>(ApplicationEntity => ApplicationEntity.Type) as QuerySettings),
                    Column(appWithCaution => appWithCaution.Application.Vendor, X("application.vendor"), Query: Query<string>(ApplicationEntity => ApplicationEntity.Vendor)),
                    Column(appWithCaution => appWithCaution.Application.Version, X("application.version")),
                    Column(appWithCaution => appWithCaution.Application.FileName, X("application.filename"), Query: Query<string>(ApplicationEntity => ApplicationEntity.FileName))
                    );
        }


    }
}
