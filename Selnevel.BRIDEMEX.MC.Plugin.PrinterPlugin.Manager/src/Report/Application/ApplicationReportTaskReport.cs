/*
 * Builds the application report from the task settings JSON and exports it as a memory stream in
 * the requested format. A report type of "application" selects a per-application table sorted by
 * name. Any other value selects a per-device table sorted by device name. Both tables are limited
 * to the chosen regions.
 */
using System;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Tasks.Report;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Report.Application
{
    public class ApplicationReportTaskReport : ReportTaskReportBase
    {
        public override string GetName(string lang)
        {
            return L10N.X("printer", "report-task.report.application", lang);
        }

        public override System.IO.MemoryStream CreateReport(string settingsJson, CommonSettings commons)
        {
            var s = JsonConvert.DeserializeObject<SettingsDto>(settingsJson);

            // When any region is allowed, a single empty Guid is passed in place of the region
            // list.
            var regions = commons.AnyRegion ? new[] { Guid.Empty } : commons.RegionIds;

            TableSettings def;
            Sort sort;
            // Any other report type, including null, selects the per-device table.
            if (s.ReportType == "application")
            {
                // The per-application table receives only the regions, while the per-device table
                // also receives the full settings JSON.
                def = TableSettingsFactory.CreateTableSettings(
                    "PrinterApplicationReportTask",
                    commons.Language,
                    string.Empty,
                    JsonConvert.SerializeObject(regions)
                );
                sort = new Sort("Name", true);
            }
            else
            {
                def = TableSettingsFactory.CreateTableSettings(
                    "PrinterApplicationDeviceReportTask",
                    commons.Language,
                    string.Empty,
                    settingsJson,
                    JsonConvert.SerializeObject(regions)
                );
                sort = new Sort("Device.DeviceName", true);
            }

            // The query carries a sort but no filters, so row selection comes entirely from the
            // table settings.
            return def.DataSourceSettings.ExportFrom(new Query(Sort: sort), ConvertFileFormatToExportAs(commons.Format))
                      .Stream;
        }
    }
}
