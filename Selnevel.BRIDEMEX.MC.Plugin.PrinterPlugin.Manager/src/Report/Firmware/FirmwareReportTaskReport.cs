/*
 * Builds the firmware report from the task settings JSON and exports it as a memory stream in the
 * requested format. The product name, when set, becomes an equality filter. The region list and
 * the settings JSON go to the table settings, and rows are sorted by device name.
 */
using System;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Tasks.Report;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Report.Firmware
{
    public class FirmwareReportTaskReport : ReportTaskReportBase
    {
        public override string GetName(string lang)
        {
            return L10N.X("printer", "report-task.report.firmware", lang);
        }

        public override System.IO.MemoryStream CreateReport(string settingsJson, CommonSettings commons)
        {
            var s = JsonConvert.DeserializeObject<SettingsDto>(settingsJson);

            Filter[] filters = null;
            // A null, empty or whitespace product leaves filters null, so firmware for every
            // product is included.
            if (!string.IsNullOrWhiteSpace(s.Product))
            {
                filters = new[]
                {
                    new Filter
                    {
                        Name = "ProductName",
                        Operation = Filter.Op.Equal,
                        Values = new[] {s.Product},
                    },
                };
            }

            // Any region: one empty Guid stands in for the region list (no region filter).
            var regions = commons.AnyRegion ? new[] { Guid.Empty } : commons.RegionIds;

            // The whole settings JSON is passed on as well as the regions, so the table settings
            // can read the other fields themselves.
            var def = TableSettingsFactory.CreateTableSettings(
                "PrinterFirmwareReportTask",
                commons.Language,
                string.Empty,
                settingsJson,
                JsonConvert.SerializeObject(regions)
            );
            // The product filter, if any, and the ascending device-name sort are both applied by
            // the export query.
            return def.DataSourceSettings.ExportFrom(new Query(filters, new Sort("DeviceName", true)), ConvertFileFormatToExportAs(commons.Format)).Stream;
        }
    }
}
