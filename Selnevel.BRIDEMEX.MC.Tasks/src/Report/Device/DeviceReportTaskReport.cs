/*
 * Builds the device report as a stream from the DeviceReportTask table source. It passes the
 * selected device id as text, the region ids as JSON, or a one-element Guid.Empty array when
 * AnyRegion is set, and the options dictionary as JSON, and sorts rows on DeviceName.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Selnevel.BRIDEMEX.MC.Tasks.Report.Device
{
    public class SettingsDto
    {
        [JsonProperty(PropertyName = "devices")]
        public Guid Devices { get; set; }

        [JsonProperty(PropertyName = "options")]
        public IDictionary<string, bool> Options { get; set; } = new Dictionary<string, bool>();
    }

    /// <summary>
    /// Report task for device report.
    /// </summary>
    public class DeviceReportTaskReport : ReportTaskReportBase
    {
        public override string GetName(string lang)
        {
            return L10N.X("base", "report-task.report.device", lang);
        }

        public override MemoryStream CreateReport(string settingsJson, CommonSettings commons)
        {
            var settings = JsonConvert.DeserializeObject<SettingsDto>(settingsJson);
            var ss = commons.AnyRegion ? new Guid[]{Guid.Empty} : commons.RegionIds;

            // Options starts as an empty dictionary, so settings without an options entry
            // serialize it as an empty JSON object; an explicit null in the JSON replaces it and
            // serializes as null.
            Func<Query, ExportAs, TableExportResult> exportFrom =
                TableSettingsFactory.CreateTableSettings("DeviceReportTask", commons.Language, string.Empty,
                    settings.Devices.ToString(),Newtonsoft.Json.JsonConvert.SerializeObject(ss),JsonConvert.SerializeObject(settings.Options)).DataSourceSettings.ExportFrom;
            var query = new Query(null, new Sort("DeviceName", true));
            var result = exportFrom(query,ConvertFileFormatToExportAs(commons.Format));
            return result.Stream;
        }
    }
}
