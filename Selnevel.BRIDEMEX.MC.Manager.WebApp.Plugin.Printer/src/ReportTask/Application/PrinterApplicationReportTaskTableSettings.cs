/*
 * Builds the application report table for a report task from region ids alone, deserialized from
 * JSON into a user region that is the only input to the base BuildDataSource.
 */
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.ReportTask;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models.Base;
using System;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models.ReportTask.Application
{
    public class PrinterApplicationReportTaskTableSettings : PrinterApplicationReportTableSettingsBase
    {
        public PrinterApplicationReportTaskTableSettings(string language, string regionIdsJson) : base(language)
        {
            var regionIds = Newtonsoft.Json.JsonConvert.DeserializeObject<Guid[]>(regionIdsJson);
            var userRegion = ReportTaskUtils.CreateUserRegionFromRegionIds(regionIds);

            BuildDataSource(userRegion);
        }
    }
}
