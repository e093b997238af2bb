namespace Selnevel.BRIDEMEX.Protocol.Config.Abm
{
    /// <summary>
    /// Result of an AbmControl call.
    /// </summary>
    public enum AbmResult
    {
        OK,
        NG,
        NotSupport,
        BadParam,
        Timeout,
        SystemError,
        Success = OK,
    }
}
