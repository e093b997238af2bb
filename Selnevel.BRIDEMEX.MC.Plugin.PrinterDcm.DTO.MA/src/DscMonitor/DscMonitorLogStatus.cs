namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DscMonitor
{
    /// <summary>
    /// Outcome per device for one monitor check; the order sets the stored number.
    /// </summary>
    public enum DscMonitorLogStatus
    {
        NoDifference,
        Differed,
        DifferedAndRevised,
        DifferedAndReviseError,
        DifferedAndRebootError,
        NotFound,
        Forbidden,
        NoResponse,
        SoapException,
        UnknownError,
        // The manager's DscMonitorSubtaskHooker logs and mails these too; the agent half sends none of them.
        IpAddressMismatch,
        DefaultPasswordMismatch
    }
}
