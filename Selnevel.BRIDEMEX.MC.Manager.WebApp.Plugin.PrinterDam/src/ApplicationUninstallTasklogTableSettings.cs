/*
 * Lays out the log table of an uninstall task from UninstallAppWithResultMsg rows, with the same
 * columns, headers and ids as the start/stop log.
 */
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using L10N = Selnevel.BRIDEMEX.MC.Commons.G10NUtils.L10N;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDam.Models
{
    public class ApplicationUninstallTasklogTableSettings : TableSettings<UninstallAppWithResultMsg>
    {
        public ApplicationUninstallTasklogTableSettings(string language) : base(language, "dam")
        {
            // Here IsSucceed fills the column with id result, where the install log uses Result.
            // The version header reuses the install log's key.
            Table(Column(e => e.IsSucceed, L10N.X("base", "subtask.log.status", language), Id: "result"),
                  Column(e => e.Name, X("application.name"), Id: "applicationName"),
                  Column(e => e.Type, X("application.type"), Id: "type"),
                  Column(e => e.Version, X("damapplication-install.tasklog.app.version")),
                  Column(e => e.Message, L10N.X("base", "subtask.log.description", language), Id: "message")
            );
        }
    }
}
