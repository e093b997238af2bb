/*
 * Table settings for the printer application report, whose constructor passes the language to the
 * base class and builds the data source with null instead of a group id.
 */
namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models
{
    #region using

    using Manager.WebApp.Plugin.Printer.Models.Base;

    #endregion

    /// <summary>
    /// Define table setting in Printer app report
    /// </summary>
    public class PrinterApplicationReportTableSettings : PrinterApplicationReportTableSettingsBase
    {
        public PrinterApplicationReportTableSettings(string language) : base(language)
        {
            this.BuildDataSource(null);
        }
    }
}
