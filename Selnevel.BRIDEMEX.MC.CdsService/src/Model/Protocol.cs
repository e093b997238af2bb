namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// HTTP protocol
    /// </summary>
    public enum Protocol : byte
    {
        /// <summary>
        /// Starts at 1, so default(Protocol) names neither scheme.
        /// </summary>
        Http = 1,
        Https = 2
    }
}
