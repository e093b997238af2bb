namespace Selnevel.BRIDEMEX.Protocol.Config.Abm
{
    /// <summary>
    /// Result of enabling one web service (see AbmControl.EnableService).
    /// </summary>
    public enum ExecuteResult
    {
        Unprocessed,
        AlreadyEnabled,
        EnabledSucceeded,
        EnabledFailed,
    }
}
