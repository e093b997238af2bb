/*
 * Builds a device report table for one device group, limited by the task's regions and shaped by
 * its option flags; every argument arrives as a string and is parsed before the base class builds
 * the data source.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.DTO;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device.Base;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql.AutoTemp;
using System;
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils.Filter;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.ReportTask.Device
{
    public class DeviceReportTaskTableSettings : DeviceWithAlertDescriptionTableSettingsBase
    {
        public DeviceReportTaskTableSettings(string Language, string groupIdStr, string regionIdsJson, string optionsJson) : base(Language)
        {
            // Guid.Parse throws FormatException on a malformed group id, so the table is not
            // built.
            Guid groupId = Guid.Parse(groupIdStr);
            Guid[] regionIds = JsonConvert.DeserializeObject<Guid[]>(regionIdsJson);
            var options = JsonConvert.DeserializeObject<IDictionary<string, bool>>(optionsJson);
            UserRegionDto userRegionDto = ReportTaskUtils.CreateUserRegionFromRegionIds(regionIds);
            BuildDataSource(groupId, userRegionDto, options);
        }
    }
}
