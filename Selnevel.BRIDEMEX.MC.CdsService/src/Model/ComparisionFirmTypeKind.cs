/*
 * Numbers four comparison firm kinds 1–4: out-type and exclude-compare, each with or without a
 * data band.
 */
namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// Comparision firm kind
    /// </summary>
    public enum ComparisionFirmTypeKind : int
    {
        OutTypeDataBand = 1,
        OutType = 2,
        ExcludeCompareDataBand = 3,
        ExcludeCompare = 4
    }
}
