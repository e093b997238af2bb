/*
 * Builds a summary counter report table keyed by counter name from settings JSON and region id
 * JSON. A table start date is read from a NodeProvider that is disposed right after. The same date
 * goes to both the data source and the settings, so both work from one starting point.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.DTO;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device.Base;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql.AutoTemp;
using System;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils.Filter;
using Selnevel.BRIDEMEX.MC.Tasks.Report.Counter;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.ReportTask.Counter
{
    public class SummaryCounterReportTaskTableSettings : CounterByCounterNameTableSettingsBase
    {
        public SummaryCounterReportTaskTableSettings(string Language, string settingsJson, string regionIdsJson) : base(Language)
        {
            var settings = JsonConvert.DeserializeObject<SettingsDto>(settingsJson);
            var userRegionDto = ReportTaskUtils.CreateUserRegionFromRegionIds(JsonConvert.DeserializeObject<Guid[]>(regionIdsJson));
            DateTime tableStartDate;
            using (NodeProvider nodeProvider = new NodeProvider())
            {
                tableStartDate = GetTableStartDate(nodeProvider);
            }

            // Language reaches the data source here as well, along with category, frequency, start
            // date, device selection and region filter.
            BuildDataSourceForDevices(
                Language,
                settings.Category,
                settings.Frequency,
                tableStartDate,
                settings.Devices, userRegionDto);
            BuildSettings(Language, settings.Frequency, tableStartDate);
        }
    }
}
