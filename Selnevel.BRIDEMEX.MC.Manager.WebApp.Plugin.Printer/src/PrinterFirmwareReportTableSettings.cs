namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models
{
    #region using

    using Manager.WebApp.Plugin.Printer.Models.Base;
    using System;

    #endregion

    /// <summary>
    /// Define table setting in Printer firmware report
    /// </summary>
    public class PrinterFirmwareReportTableSettings : PrinterFirmwareReportTableSettingsBase
    {
        /// <summary>
        /// Index column for main firmware version
        /// </summary>
        private const int IndexOfMainFirmwareVersion = 3;

        /// <summary>
        /// Builds the data source for the given group; IndexOfMainFirmwareVersion is declared here
        /// but not read by this constructor.
        /// </summary>
        public PrinterFirmwareReportTableSettings(string language, Guid groupId) : base(language)
        {
            this.BuildDataSource(groupId);
        }
    }
}
