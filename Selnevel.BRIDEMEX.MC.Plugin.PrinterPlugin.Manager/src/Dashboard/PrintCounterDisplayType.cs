/*
 * Choice between showing a print counter as a count or a ratio.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard
{
    public enum PrintCounterDisplayType
    {
        Count,
        Ratio
    }
}
