/*
 * Builds a supply report table for one group and supply type by handing both unchanged to the base
 * BuildDataSource once the language is set.
 */
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models.Base;
using System;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models
{
    public class PrinterSupplyReportTableSettings : PrinterSupplyReportTableSettingsBase
    {
        public PrinterSupplyReportTableSettings(string language, Guid groupId, string type) : base(language)
        {
            BuildDataSource(groupId, type);
        }
    }
}
