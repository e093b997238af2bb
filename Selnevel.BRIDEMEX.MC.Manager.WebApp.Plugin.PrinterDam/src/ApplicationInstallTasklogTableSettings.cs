/*
 * Lays out the log table of an install task, with one InstallAppWithResultMsg per row: result,
 * application name, vendor, version, file name and message.
 */
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using L10N = Selnevel.BRIDEMEX.MC.Commons.G10NUtils.L10N;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDam.Models
{
    public class ApplicationInstallTasklogTableSettings : TableSettings<InstallAppWithResultMsg>
    {
        public ApplicationInstallTasklogTableSettings(string language) : base(language, "dam")
        {
            // Status and description headers come from the "base" localization set for this
            // language; the others use X. Only result, applicationName and message get ids.
            Table(Column(e => e.Result, L10N.X("base", "subtask.log.status", language), Id: "result"),
                  Column(e => e.Name, X("damapplication-install.tasklog.name"), Id: "applicationName"),
                  Column(e => e.Vendor, X("damapplication-install.tasklog.vendor")),
                  Column(e => e.Version, X("damapplication-install.tasklog.app.version")),
                  Column(e => e.FileName, X("damapplication-install.tasklog.fileName")),
                  Column(e => e.Message, L10N.X("base", "subtask.log.description", language), Id: "message")
            );
        }
    }
}
