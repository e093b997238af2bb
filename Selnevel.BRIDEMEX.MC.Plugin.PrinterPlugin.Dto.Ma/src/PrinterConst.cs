namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma
{
    /// <summary>
    /// MA rest api name(align with oipmod\ewsRepo\plugins\Printer\Printer.txt)
    /// </summary>
    public static class RestApiPath
    {
        /// <summary>
        /// the Printers rest api path.
        /// </summary>
        public const string Printers = "printers";
    }
}

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA
{
    /// <summary>
    /// Error status
    /// </summary>
    public enum SubtaskErrorStatus : int
    {
        /// <summary>
        /// DeviceCommunicationError
        /// </summary>
        DeviceCommunicationError,

        /// <summary>
        /// AuthError
        /// </summary>
        AuthError,

        /// <summary>
        /// Unexpected
        /// </summary>
        Unexpected,

        UnKnown,

        Critical,

        NotSupport,

        NormalError,

        CriticalError,

        Warn,

        Failed,

        /// <summary>
        /// ValidError (the DFU agent: a firmware update the device or the L-CDS refused)
        /// </summary>
        ValidError,
    }
}
