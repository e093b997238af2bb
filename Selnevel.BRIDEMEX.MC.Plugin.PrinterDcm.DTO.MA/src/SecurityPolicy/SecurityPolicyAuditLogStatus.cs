namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy
{
    /// <summary>
    /// Audit outcome per device; the order fixes stored numbers.
    /// </summary>
    public enum SecurityPolicyAuditLogStatus
    {
        NoDifference,
        Differed,
        DifferedAndRevised,
        DifferedAndReviseError,
        DifferedAndRebootError,
        VersionMismatch,
        Forbidden,
        NoResponse,
        // The manager's SecurityPolicyMonitorSubtaskHooker handles these too; the agent half sends none of them.
        ChangedButIgnored,
        Fail,
        NoLogs
    };
}
