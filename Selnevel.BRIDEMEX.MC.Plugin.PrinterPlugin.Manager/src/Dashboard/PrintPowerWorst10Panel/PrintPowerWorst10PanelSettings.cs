/*
 * Settings for the power worst-10 panel, binding the shared worst-10 settings base to
 * PowerSummaryType.
 */
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard.PrintWorst10PanelBase;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard.PrintPowerWorst10Panel
{
    public class PrintPowerWorst10PanelSettings : PrintWorst10PanelSettingsBase<PowerSummaryType>
    {
    }

}
