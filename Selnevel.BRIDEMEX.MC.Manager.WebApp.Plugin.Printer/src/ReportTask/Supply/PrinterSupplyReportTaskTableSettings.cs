/*
 * Builds the supply report table for a report task from JSON settings and region ids, turning the
 * chosen supply into the value BuildDataSource expects before passing devices, supply, region and
 * options on.
 */
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.ReportTask;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models.Base;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Report.Supply;
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models.ReportTask.Supply
{
    public class PrinterSupplyReportTaskTableSettings : PrinterSupplyReportTableSettingsBase
    {
        public PrinterSupplyReportTaskTableSettings(string language, string settingsJson, string regionIdsJson) : base(language)
        {
            var settings = JsonConvert.DeserializeObject<SettingsDto>(settingsJson);
            var regionIds = JsonConvert.DeserializeObject<Guid[]>(regionIdsJson);
            var userRegion = ReportTaskUtils.CreateUserRegionFromRegionIds(regionIds);
            string supply;

            // Only the exact string "all" is replaced by the text form of Guid.Empty; any other
            // value, including "All" or null, passes through unchanged.
            if (settings.Supply != "all")
            {
                supply = settings.Supply;
            }
            else
            {
                supply = Guid.Empty.ToString();
            }

            BuildDataSource(settings.Devices, supply, userRegion, settings.Options);
        }
    }
}
