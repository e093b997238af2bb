namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// Compatibility id of additionalset
    /// </summary>
    public enum CompatibilityId : int
    {
        /// <summary>
        /// Values start at 1, so a default of 0 matches no member.
        /// </summary>
        AutoUp = 1,
        Diff = 2
    }
}
