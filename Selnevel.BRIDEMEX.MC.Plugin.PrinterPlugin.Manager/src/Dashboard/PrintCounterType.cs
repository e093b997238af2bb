/*
 * Ways a dashboard panel can split its print counts.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard
{
    public enum PrintCounterType
    {
        /// <summary>
        /// First member, so a PrintCounterType left unset in panel settings means this.
        /// </summary>
        ColorVsWhiteBlack,
        OneSideVsTwoSides,
        Grouped
    }
}
