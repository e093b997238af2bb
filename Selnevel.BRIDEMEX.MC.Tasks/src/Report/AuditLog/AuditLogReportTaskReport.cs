/*
 * Builds the audit log report as a stream. Only the category from the settings is used: with the
 * language it selects the table source under the key AuditLogReport, whose export delegate runs a
 * query sorted on the At column in the requested format. The region fields of the common settings
 * are not read here.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Newtonsoft.Json;
using System;
using System.IO;

namespace Selnevel.BRIDEMEX.MC.Tasks.Report.AuditLog
{
    public class SettingsDto
    {
        [JsonProperty(PropertyName = "category")]
        public string Category { get; set; }
    }

    /// <summary>
    /// Report task for AuditLog report.
    /// </summary>
    public class AuditLogReportTaskReport : ReportTaskReportBase
    {
        private const string OWNERCLASS = "AuditLogReport";

        public override string GetName(string lang)
        {
            return L10N.X("base", "report-task.report.auditlog", lang);
        }

        public override MemoryStream CreateReport(string settingsJson, CommonSettings commons)
        {
            // The settings JSON is expected to hold a category entry; a missing entry leaves
            // Category null, which is passed on unchanged.
            var settings = JsonConvert.DeserializeObject<SettingsDto>(settingsJson);
            Func<Query, ExportAs, TableExportResult> exportFrom =
                TableSettingsFactory.CreateTableSettings(OWNERCLASS, commons.Language, string.Empty, settings.Category).DataSourceSettings.ExportFrom;
            var query = new Query(null, new Sort("At", true));
            var result = exportFrom(query,ConvertFileFormatToExportAs(commons.Format));
            return result.Stream;
        }
    }
}
