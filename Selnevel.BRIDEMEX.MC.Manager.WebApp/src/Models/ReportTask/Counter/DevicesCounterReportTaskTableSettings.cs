/*
 * Builds a per-device counter report table from a task's stored settings JSON and region id JSON.
 * The settings are deserialized and the region ids become a region filter. A table start date is
 * read once from a NodeProvider that is disposed straight away. The base class then builds the
 * data source and the column settings from these values, and both receive the same start date.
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
    public class DevicesCounterReportTaskTableSettings : CounterbyDeviceAngFrequencyTableSettingsBase
    {
        public DevicesCounterReportTaskTableSettings(string Language, string settingsJson, string regionIdsJson) : base(Language)
        {
            var settings = JsonConvert.DeserializeObject<SettingsDto>(settingsJson);
            // An array holding Guid.Empty turns region filtering off, as ReportTaskUtils shows.
            var userRegionDto = ReportTaskUtils.CreateUserRegionFromRegionIds(JsonConvert.DeserializeObject<Guid[]>(regionIdsJson));
            DateTime tableStartDate;
            using (NodeProvider nodeProvider = new NodeProvider())
            {
                tableStartDate = GetTableStartDate(nodeProvider);
            }
            BuildDataSource(
                tableStartDate,
                settings.Category, 
                settings.Frequency,
                settings.Counter,
                settings.Devices, userRegionDto);
            BuildSettings(tableStartDate, Language, settings.Frequency, settings.Counter, settings.Options);
        }
    }
}
