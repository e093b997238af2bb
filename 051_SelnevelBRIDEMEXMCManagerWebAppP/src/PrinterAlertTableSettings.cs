using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models
{
    /// <summary>
    /// Table layout for printer alerts, one row for each alert.
    /// </summary>
    public class PrinterAlertTableSettings : TableSettings<Alert>
    {
        public PrinterAlertTableSettings(string language) : base(language, "printer")
        {
            // Code, severity, training level and group are enum columns, so each one sorts through
            // its own sqlField. The group index and the description give no sqlField.
            Table( Column<Alert.PrtAlertCodeTC>(Alert => Alert.PrtAlertCode, "alert.PrtAlertCode", serializable: true, sortable: true, sqlField: "prtAlertCode"),
                   Column<Alert.PrtAlertSeverityLevelTC>(Alert => Alert.PrtAlertSeverityLevel, "alert.PrtAlertSeverityLevel", serializable: true, sortable: true, sqlField: "prtAlertSeverityLevel"),
                   Column<Alert.PrtAlertTrainingLevelTC>(Alert => Alert.PrtAlertTrainingLevel, "alert.PrtAlertTrainingLevel", serializable: true, sortable: true, sqlField: "prtAlertTrainingLevel"),
                   Column<Alert.PrtAlertGroupTC>(Alert => Alert.PrtAlertGroup, "alert.PrtAlertGroup", serializable: true, sortable: true, sqlField: "prtAlertGroup"),
                   Column<int>(Alert => Alert.PrtAlertGroupIndex, "alert.PrtAlertGroupIndex", serializable: true, sortable: true),
                   Column<uint>(Alert => Alert.Duration, "alert.Duration", serializable: true, sortable: true, sqlField: "duration"),
                   Column<string>(Alert => Alert.PrtAlertDescription, "alert.PrtAlertDescription", serializable: true, sortable: true));
        }
    }
}
