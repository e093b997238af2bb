/*
 * Panel settings whose StatusSummaryType chooses the status levels that are summed; all members
 * come from the base class.
 */
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard.PrintWorst10PanelBase;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard.PrintServiceLevelWorst10Panel {
    public class PrintServiceLevelWorst10PanelSettings : PrintWorst10PanelSettingsBase<StatusSummaryType> {
    }
}
