/*
 * Builds the firmware update log table for a report task from raw string arguments. The group id,
 * a JSON array of region Guids and a JSON object of named boolean options are parsed and passed to
 * BuildDataSource.
 */
using Selnevel.BRIDEMEX.MC.CdsService;
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.ReportTask;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDfu.Models.Base;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDfu.Models.ReportTask.FirmwareUpdate
{
    public class PrinterFirmwareUpdateReportTaskTableSettings : FirmUpdateLogTableSettingsBase
    {
        public PrinterFirmwareUpdateReportTaskTableSettings(string language, string group, string regionIdsJson, string optionsJson)
            : base(language)
        {
            // Guid.Parse throws on a malformed or null group, which stops construction before any
            // JSON is read.
            Guid groupId = Guid.Parse(group);
            UserRegionDto userRegion = ReportTaskUtils.CreateUserRegionFromRegionIds(JsonConvert.DeserializeObject<Guid[]>(regionIdsJson));
            // JSON such as {"a":true} maps option names to flags, and BuildDataSource decides
            // which names it uses.
            IDictionary<string, bool> options = JsonConvert.DeserializeObject<IDictionary<string, bool>>(optionsJson);
            BuildDataSource(groupId, userRegion, options);
        }

    }
}
