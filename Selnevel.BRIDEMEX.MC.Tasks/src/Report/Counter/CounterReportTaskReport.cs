/*
 * Builds a counter report as a stream. The report type from the settings picks both the table
 * source, named after the type, and the sort column. The table source receives the raw settings
 * JSON and the serialized region ids, or a one-element Guid.Empty array for AnyRegion.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Selnevel.BRIDEMEX.MC.Tasks.Report.Counter
{
    public class SettingsDto
    {
        [JsonProperty(PropertyName = "devices")]
        public Guid Devices { get; set; }

        [JsonProperty(PropertyName = "category")]
        public string Category { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string ReportType { get; set; }

        [JsonProperty(PropertyName = "frequency")]
        public Node.Frequency Frequency { get; set; }

        [JsonProperty(PropertyName = "counter")]
        public string Counter { get; set; }

        [JsonProperty(PropertyName = "options")]
        public IDictionary<string, bool> Options { get; set; } = new Dictionary<string, bool>();
    }

    public class CounterReportTaskReport : ReportTaskReportBase
    {
        /// <summary>
        /// Maps each supported report type to its sort column; LifeCount maps to null, which makes
        /// the export run with a null query. A type not in this table makes the indexer below throw
        /// KeyNotFoundException, so each new counter report type needs an entry here.
        /// </summary>
        private static Dictionary<string, string> SortNames = new Dictionary<string, string>()
        {
            { "Devices", "DeviceName" },
            { "Summary", "DeviceName" },
            { "LifeCount", null }
        };

        public override string GetName(string lang)
        {
            return L10N.X("base", "report-task.report.counter", lang);
        }

        public override MemoryStream CreateReport(string settingsJson, CommonSettings commons)
        {
            var settings = JsonConvert.DeserializeObject<SettingsDto>(settingsJson);
            var ss = commons.AnyRegion ? new Guid[]{Guid.Empty} : commons.RegionIds;

            // Example: type Summary gives the table key SummaryCounterReportTask and a sort on
            // DeviceName, while LifeCount gives LifeCountCounterReportTask and no query.
            Func<Query, ExportAs, TableExportResult> exportFrom =
                TableSettingsFactory.CreateTableSettings(settings.ReportType + "CounterReportTask", commons.Language, string.Empty,
                    settingsJson, Newtonsoft.Json.JsonConvert.SerializeObject(ss)).DataSourceSettings.ExportFrom;
            var query = string.IsNullOrEmpty(SortNames[settings.ReportType]) ? null : new Query(null, new Sort(SortNames[settings.ReportType], true));
            var result = exportFrom(query,ConvertFileFormatToExportAs(commons.Format));
            return result.Stream;
        }
    }
}
