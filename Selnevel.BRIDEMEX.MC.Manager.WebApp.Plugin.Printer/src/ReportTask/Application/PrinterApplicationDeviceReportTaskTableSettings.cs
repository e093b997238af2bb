/*
 * Builds the per-device application report table for a report task: settings and region ids arrive
 * as JSON strings, the ids become a user region, and devices, region and options feed the base
 * BuildDataSource.
 */
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.ReportTask;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models.Base;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Report.Application;
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models.ReportTask.Application
{
    public class PrinterApplicationDeviceReportTaskTableSettings : PrinterApplicationDeviceReportTableSettingsBase
    {
        public PrinterApplicationDeviceReportTaskTableSettings(string language, string settingsJson, string regionIdsJson) : base(language)
        {
            var settings = JsonConvert.DeserializeObject<SettingsDto>(settingsJson);
            // regionIdsJson must be a JSON array of GUIDs, since the ids are turned into a user
            // region before any data is built.
            var regionIds = JsonConvert.DeserializeObject<Guid[]>(regionIdsJson);
            var userRegion = ReportTaskUtils.CreateUserRegionFromRegionIds(regionIds);

            BuildDataSource(settings.Devices, userRegion, settings.Options);
        }
    }
}
