/*
 * Table settings for the printer application device report: the constructor hands the language to
 * the base class, then builds the data source for the given group id.
 */
namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models
{
    #region using

    using Manager.WebApp.Plugin.Printer.Models.Base;
    using System;

    #endregion

    /// <summary>
    /// Define table setting in Printer app device report
    /// </summary>
    public class PrinterApplicationDeviceReportTableSettings : PrinterApplicationDeviceReportTableSettingsBase
    {
        public PrinterApplicationDeviceReportTableSettings(string language, Guid groupId) : base(language)
        {
            this.BuildDataSource(groupId);
        }
    }
}
