/*
 * Lays out the table of applications that can be installed, with one row per Application. It has
 * name, type, vendor, version and file name columns and no data source of its own.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDam.Models
{
    /// <summary>The install application table settings.</summary>
    /// <seealso cref="TableSettings{TModel}"/>
    public class InstallAppTableSettings : TableUtils.TableSettings<Application>
    {
        /// <summary>Initializes a new instance of the <see cref="InstallAppTableSettings"/> class.</summary>
        /// <param name="language">The language.</param>
        public InstallAppTableSettings(string language) : base(language, "dam")
        {
            // Only Name and Type add a fifth string argument. Vendor and Version stop after the
            // two flags, and FileName passes only its value and header key.
            Table(
                Column(app => app.Name, X("application.name"), false, true, null, "applicationName"),
                Column(app => app.Type, X("application.type"), false, true, null, "applicationType"),
                Column(app => app.Vendor, X("application.vendor"), false, true),
                Column(app => app.Version, X("application.version"), false, true),
                Column(app => app.FileName, X("application.filename"))
            );
        }
    }
}
