/*
 * Builds the status report as a stream from the StatusReportTask table source. It passes the whole
 * settings JSON unchanged together with the serialized region ids, or a one-element Guid.Empty
 * array for AnyRegion, and sorts rows on DeviceName.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Selnevel.BRIDEMEX.MC.Tasks.Report.Status
{
    public class SettingsDto
    {
        [JsonProperty(PropertyName = "devices")]
        public Guid Devices { get; set; }

        [JsonProperty(PropertyName = "category")]
        public string Category { get; set; }

        [JsonProperty(PropertyName = "level")]
        public string Level { get; set; }

        [JsonProperty(PropertyName = "frequency")]
        public Node.Frequency Frequency { get; set; }

        [JsonProperty(PropertyName = "options")]
        public IDictionary<string, bool> Options { get; set; } = new Dictionary<string, bool>();
    }

    public class StatusReportTaskReport : ReportTaskReportBase
    {
        public override string GetName(string lang)
        {
            return L10N.X("base", "report-task.report.status", lang);
        }

        public override MemoryStream CreateReport(string settingsJson, CommonSettings commons)
        {
            var settings = JsonConvert.DeserializeObject<SettingsDto>(settingsJson);
            // For AnyRegion the region ids are ignored even if some are present, and the
            // one-element Guid.Empty array is serialized in their place.
            var ss = commons.AnyRegion ? new Guid[]{Guid.Empty} : commons.RegionIds;

            Func<Query, ExportAs, TableExportResult> exportFrom =
                TableSettingsFactory.CreateTableSettings("StatusReportTask", commons.Language, string.Empty,
                    settingsJson,Newtonsoft.Json.JsonConvert.SerializeObject(ss)).DataSourceSettings.ExportFrom;
            var query = new Query(null, new Sort("DeviceName", true));
            // The format string from the common settings is converted by the base class into the
            // ExportAs value the export delegate expects.
            var result = exportFrom(query,ConvertFileFormatToExportAs(commons.Format));
            return result.Stream;
        }
    }
}
