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
        UnknownError
    }
}
