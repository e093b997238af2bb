namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma
{
    /// <summary>
    /// repository supply level type details(align with oipmod\ewsRepo\plugins\pwsScanner\pwsScanner.txt)
    /// </summary>
    public enum SuppliesLevelType: int
    {
        /// <summary>
        /// Negative values are sentinels kept apart from real supply levels, which are zero or
        /// above.
        /// </summary>
        PrtMarkerSuppliesLevel_Other = -1,
        PrtMarkerSuppliesLevel_Unknown = -2,
        PrtMarkerSuppliesLevel_HaveSpace = -3,
    }

    /// <summary>
    /// repository source level type details(align with oipmod\ewsRepo\plugins\pwsScanner\pwsScanner.txt)
    /// </summary>
    public enum InputCurrentLevelType: int
    {
        /// <summary>
        /// Same sentinels as supply levels: -1 other, -2 unknown, -3 space remaining.
        /// </summary>
        PrtInputCurrentLevel_Other = -1,
        PrtInputCurrentLevel_Unknown = -2,
        PrtInputCurrentLevel_HaveSpace = -3,
    }
}
