/*
 * Declares a "dam" table of UninstallAppInfo rows with name, type, version and id columns; it
 * registers no data source or query fields.
 */
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Dto = Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDam.Models
{
    public class UninstallAppTableSettings : TableSettings<Dto.UninstallAppInfo>
    {
        public UninstallAppTableSettings(string language) : base(language, "dam")
        {
            // Only name and type carry an Id; version and id have none.
            this.Table(
                Column(app => app.Name, X("application.name"), Id: "applicationName"),
                Column(app => app.Type, X("application.type"), Id: "applicationType"),
                Column(app => app.Version, X("application.version")),
                Column(app => app.Id, X("application.id")));
        }
    }
}
