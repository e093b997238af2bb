/*
 * Builds the supply report by handing the settings JSON and region list to the
 * "PrinterSupplyReportTask" table settings. It exports the rows, sorted by device name, as a
 * memory stream in the requested format. Apart from the regions, every selection detail comes from
 * the settings JSON, because the query adds no filters.
 */
using System;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Tasks.Report;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Report.Supply
{
    /// <summary>
    /// 消耗品レポートタスクのためのレポートクラス。
    /// </summary>
    public class SupplyReportTaskReport : ReportTaskReportBase
    {
        public override string GetName(string lang)
        {
            return L10N.X("printer", "report-task.report.supply", lang);
        }

        public override System.IO.MemoryStream CreateReport(string settingsJson, CommonSettings commons)
        {
            // For any region, a single empty Guid is passed as the region list (no region filter).
            var regions = commons.AnyRegion ? new[] {Guid.Empty} : commons.RegionIds;

            var def = TableSettingsFactory.CreateTableSettings(
                "PrinterSupplyReportTask",
                commons.Language,
                string.Empty,
                settingsJson,
                JsonConvert.SerializeObject(regions)
            );
            // Only an ascending sort on DeviceName is given, so the table settings alone decide
            // which rows appear.
            return def.DataSourceSettings.ExportFrom(new Query(Sort: new Sort("DeviceName", true)), ConvertFileFormatToExportAs(commons.Format)).Stream;
        }
    }
}
