/*
 * Lays out the log table of an application start or stop task from PowerResultAppInfo rows:
 * success flag, name, type, version and message.
 */
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using L10N = Selnevel.BRIDEMEX.MC.Commons.G10NUtils.L10N;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDam.Models
{
    public class ApplicationStartStopTasklogTableSettings : TableSettings<PowerResultAppInfo>
    {
        public ApplicationStartStopTasklogTableSettings(string language) : base(language, "dam")
        {
            // Status and description headers are read from the "base" localization set, as in the
            // other task logs. The version header reuses the install task log's key.
            Table(Column(e => e.IsSucceed, L10N.X("base", "subtask.log.status", language), Id: "result"),
                Column(e => e.Name, X("application.name"), Id: "applicationName"),
                Column(e => e.Type, X("application.type"), Id: "type"),
                Column(e => e.Version, X("damapplication-install.tasklog.app.version")),
                Column(e => e.Message, L10N.X("base", "subtask.log.description", language), Id: "message")
                );
        }
    }
}
