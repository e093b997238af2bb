namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// Compatibility value for DiffComparison
    /// </summary>
    public enum CompatibilityValue : int
    {
        /// <summary>
        /// On is 0, so an unset or default value reads as On.
        /// </summary>
        On = 0,
        Off = 1
    }
}
