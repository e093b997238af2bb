/*
 * Builds a life-count counter report table from settings JSON and region id JSON. Unlike the other
 * counter reports, it reads no table start date and no frequency. The data source uses only the
 * category, the device selection and the region filter, and the settings use the language,
 * category and options.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.DTO;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device.Base;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql.AutoTemp;
using System;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils.Filter;
using Selnevel.BRIDEMEX.MC.CounterTypeManager.BusinessModel;
using Selnevel.BRIDEMEX.MC.Tasks.Report.Counter;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.ReportTask.Counter
{
    public class LifeCountCounterReportTaskTableSettings : CounterByDeviceTableSettingsBase
    {
        public LifeCountCounterReportTaskTableSettings(string Language, string settingsJson, string regionIdsJson) : base(Language)
        {
            var settings = JsonConvert.DeserializeObject<SettingsDto>(settingsJson);
            // Guid.Empty among the ids means no region filter.
            var userRegionDto = ReportTaskUtils.CreateUserRegionFromRegionIds(JsonConvert.DeserializeObject<Guid[]>(regionIdsJson));
            BuildDataSource(settings.Category, settings.Devices, userRegionDto);
            BuildSettings(Language, settings.Category, settings.Options);
        }
    }
}
