/*
 * Builds a firmware-update report as a stream. It deserializes the report settings, packs the
 * device id, regions and options into parameters for the "PrinterFirmwareUpdateReportTask" table,
 * and exports that table in the requested format, sorted on DeviceName.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Tasks.DataSource;
using Selnevel.BRIDEMEX.MC.Tasks.Report;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.Report.FirmwareUpdate
{
    public class FirmwareUpdateReportTaskReport : ReportTaskReportBase
    {
        public override string GetName(string lang)
        {
            return L10N.X("dfu", "report-task.report.firmware-update", lang);
        }

        public override MemoryStream CreateReport(string settingsJson, CommonSettings commons)
        {
            // When AnyRegion is set, the region list passed on is a single Guid.Empty instead of
            // the selected region ids.
            IEnumerable<Guid> regions = commons.AnyRegion ? new[] { Guid.Empty } : commons.RegionIds;
            
            SettingsDto settings = JsonConvert.DeserializeObject<SettingsDto>(settingsJson);
            
            // The parameters are positional: the device id as text, the regions as a JSON array,
            // then the options as a JSON object.
            var eParameter = new[]
            {
                settings.Devices.ToString(),
                JsonConvert.SerializeObject(regions),
                JsonConvert.SerializeObject(settings.Options)
            };
            TableSettings ts = TableSettingsFactory.CreateTableSettings("PrinterFirmwareUpdateReportTask", commons.Language,
                                                string.Empty, eParameter);
            Query query = new Query(null, new Sort("DeviceName", true));

            TableExportResult eResult = ts.DataSourceSettings.ExportFrom(query, ConvertFileFormatToExportAs(commons.Format));
            return eResult.Stream;
        }
    }

    public class SettingsDto
    {
        [JsonProperty(PropertyName = "devices")]
        public Guid Devices { get; set; }
        [JsonProperty(PropertyName = "options")]
        public IDictionary<string, bool> Options { get; set; } = new Dictionary<string, bool>();
    }
}
