namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// Base firmware status
    /// </summary>
    public enum BaseStatus : byte
    {
        /// <summary>
        /// No member has the value 0, so default(BaseStatus) is not a named status.
        /// </summary>
        Public = 1,
        Stop = 2
    }
}
