/*
 * Builds a firmware report table for a report task by deserializing its settings and region ids
 * from JSON and handing devices, region and options to the base data source builder.
 */
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.ReportTask;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models.Base;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Report.Firmware;
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models
{
    public class PrinterFirmwareReportTaskTableSettings : PrinterFirmwareReportTableSettingsBase
    {
        public PrinterFirmwareReportTaskTableSettings(string language, string settingsJson, string regionIdsJson) : base(language)
        {
            // settingsJson must hold a JSON object, because the literal null yields null here and
            // reading settings.Devices below then throws.
            var settings = JsonConvert.DeserializeObject<SettingsDto>(settingsJson);
            var regionIds = JsonConvert.DeserializeObject<Guid[]>(regionIdsJson);
            var userRegion = ReportTaskUtils.CreateUserRegionFromRegionIds(regionIds);

            BuildDataSource(settings.Devices, userRegion, settings.Options);
        }
    }
}
