/*
 * Builds the JSON data for a dashboard panel that charts printer counters of one region over time.
 * GetData reads the panel settings and returns an empty array when the user's region list excludes
 * the chosen region. Otherwise it queries that region's counter summaries from a NodeProvider. The
 * summaries are matched to time periods that end at the same date used for the query, and
 * PrintDashboardHelper turns them into either color versus black-and-white or one-sided versus
 * two-sided series.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Dashboard;
using Selnevel.BRIDEMEX.MC.Dashboard.Model;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard.PrintCountByRegionPanel
{
    /// <summary>
    /// PrintCountOfRegion DataSource
    /// </summary>
    public class PrintCountOfRegionDashboardDataSource : DashboardDataSource
    {
        /// <summary>
        /// DataSource constructor
        /// </summary>
        /// <param name="lang"></param>
        /// <param name="userName"></param>
        public PrintCountOfRegionDashboardDataSource(string lang, string userName)
            : base(lang, userName)
        {
        }

        /// <summary>
        /// GetData
        /// </summary>
        /// <param name="request"></param>
        /// <returns>List of print data</returns>
        public override string GetData(DataSourceRequest request)
        {
            // request.Settings holds the panel settings as JSON, and RegionId, Frequency and
            // PrintCounterType below all come from it.
            PrintCountOfRegionPanelSettings settings = JsonConvert.DeserializeObject<PrintCountOfRegionPanelSettings>(request.Settings);

            IEnumerable<Guid> regions;
            // The access check applies only when GetUserRegions returns true, and a region missing
            // from the returned list yields an empty array rather than an error.
            if (RegionUtils.GetUserRegions(this.Username, out regions) && !regions.Contains(settings.RegionId))
                return JsonConvert.SerializeObject(new PrintCounterPanelData[0]);

            var filters = new Filter[] { MakeRegionFilter(settings.RegionId, "RegionId") };
            IEnumerable<DeviceCounterSummaryByFreqency> data;
            DateTime end;
            using (NodeProvider provider = new NodeProvider())
            {
                // end is shared by the counter query and the period list below, so both describe
                // the same span.
                end = PrintDashboardHelper.Max(provider.GetLastDailyCounterDate(), DateTime.Now);
                // ToList reads the query results while the provider is still open inside the using
                // block.
                data = provider.GetCounterSummariesByFrequency("Printer", settings.Frequency, end, null, filters).ToList();

            }

            var timeFrequency = TimeFrequency.CreateBy(settings.Frequency, end);
            // The periods are reversed before the labels are made from them, so dateList and
            // labelList keep the same order with one label per period.
            var dateList = timeFrequency.MakeTimePeriods().Reverse();
            var labelList = dateList.Select(x => timeFrequency.ToL10n(x));

            if (settings.PrintCounterType == PrintCounterType.ColorVsWhiteBlack)
                return JsonConvert.SerializeObject(PrintDashboardHelper.MakeColorData(dateList, labelList, data, Language));
            else if (settings.PrintCounterType == PrintCounterType.OneSideVsTwoSides)
                return JsonConvert.SerializeObject(PrintDashboardHelper.MakeSideData(dateList, labelList, data, Language));

            // Reached for any PrintCounterType other than the two handled above.
            return JsonConvert.SerializeObject(new PrintCounterPanelData[0]);
        }

        /// <summary>
        /// Builds an equality filter on the given column, with the region id as its single string
        /// value.
        /// </summary>
        private Filter MakeRegionFilter(Guid regionId, string columnName)
        {
            return new Filter()
            {
                Name = columnName,
                Operation = Filter.Op.Equal,
                Values = new string[] { regionId.ToString() }
            };
        }
    }
}
