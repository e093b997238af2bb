/*
 * Declares a two-column "dam" table of StartStopAppInfo rows, showing each application's name and
 * versions, with no data source or query fields.
 */
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Dto = Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDam.Models
{
    public class StartStopAppTableSettings : TableSettings<Dto.StartStopAppInfo>
    {
        public StartStopAppTableSettings(string language)
            : base(language, "dam")
        {
            // Only the name column gets an Id, "applicationName", the same Id used for that column
            // in the other application tables.
            this.Table(
                Column(app => app.Name, X("application.name"), Id: "applicationName"),
                Column(app => app.Versions, X("application.version")));
        }
    }
}
