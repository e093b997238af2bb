/*
 * Builds a status summary report table from settings JSON and region id JSON. The start date is
 * read from a short-lived NodeProvider and turns the settings frequency into a TimeFrequency. That
 * one object, together with the parsed summary level, drives both the data source and the column
 * settings.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.DTO;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device.Base;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql.AutoTemp;
using System;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils.Filter;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Tasks.Report.Status;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.ReportTask.Status
{
    public class StatusReportTaskTableSettings : StatusSummaryTableSettingsBase
    {
        public StatusReportTaskTableSettings(string Language, string settingsJson, string regionIdsJson) : base(Language)
        {
            SettingsDto settings = JsonConvert.DeserializeObject<SettingsDto>(settingsJson);
            UserRegionDto userRegionDto = ReportTaskUtils.CreateUserRegionFromRegionIds(JsonConvert.DeserializeObject<Guid[]>(regionIdsJson));
            // Options go to the settings only, not to the data source.
            var options = settings.Options;
            DateTime tableStartDate;
            using (NodeProvider nodeProvider = new NodeProvider())
            {
                tableStartDate = GetTableStartDate(nodeProvider);
            }
            SummaryType summaryType;
            // Enum.TryParse matches the level name case-sensitively and also accepts numeric
            // strings; a null, empty or unknown level falls back to ServiceCallOrErrorOrWarning.
            if (!Enum.TryParse(settings.Level, out summaryType))
            {
                summaryType = SummaryType.ServiceCallOrErrorOrWarning;
            }
            var frequency = TimeFrequency.CreateBy(settings.Frequency, tableStartDate);
            BuildDataSource(frequency, settings.Category, summaryType, settings.Devices, userRegionDto);
            BuildSettings(Language, frequency, summaryType, options);
        }
    }
}
