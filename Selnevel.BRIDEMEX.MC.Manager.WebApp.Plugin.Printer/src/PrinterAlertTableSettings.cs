/*
 * Defines the printer alert table as seven exportable, sortable columns over Alert rows, all
 * declared once in the constructor from the language it is given. Five of them sort through a
 * named query key and two do not.
 */
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models
{
    public class PrinterAlertTableSettings : TableSettings<Alert>
    {
        /// <summary>
        /// Duration is read as an unsigned value, so its column is typed uint to match, and it is
        /// the one non-enum column here that still names a query key for sorting.
        /// </summary>
        public PrinterAlertTableSettings(string language) : base(language, "printer")
        {
            // Code, severity, training level and group are enum columns, so each one sorts through
            // its own query key. The group index and the description give none.
            Table( Column<Alert.PrtAlertCodeTC>(Alert => Alert.PrtAlertCode, "alert.PrtAlertCode", Exportable: true, sortable: true, Query: Query("prtAlertCode")),
                   Column<Alert.PrtAlertSeverityLevelTC>(Alert => Alert.PrtAlertSeverityLevel, "alert.PrtAlertSeverityLevel", Exportable: true, sortable: true, Query: Query("prtAlertSeverityLevel")),
                   Column<Alert.PrtAlertTrainingLevelTC>(Alert => Alert.PrtAlertTrainingLevel, "alert.PrtAlertTrainingLevel", Exportable: true, sortable: true, Query: Query("prtAlertTrainingLevel")),
                   Column<Alert.PrtAlertGroupTC>(Alert => Alert.PrtAlertGroup, "alert.PrtAlertGroup", Exportable: true, sortable: true, Query: Query("prtAlertGroup")),
                   Column<int>(Alert => Alert.PrtAlertGroupIndex, "alert.PrtAlertGroupIndex", Exportable: true, sortable: true),
                   Column<uint>(Alert => Alert.Duration, "alert.Duration", Exportable: true, sortable: true, Query: Query("duration")),
                   Column<string>(Alert => Alert.PrtAlertDescription, "alert.PrtAlertDescription", Exportable: true, sortable: true));
        }
    }
}
