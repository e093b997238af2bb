/*
 * Builds the JSON for a per-device drill-down showing what share of each time period the device
 * spent at each status level. GetData checks that the device exists and fixes a start date with
 * GetTableStartDate. It then pulls the device's status summaries and the period list from that
 * same start date and frequency. The periods are walked in reverse order, each is matched to its
 * summary by date, and each becomes a labelled entry with five series computed by GetPercent.
 */
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Dashboard;
using Selnevel.BRIDEMEX.MC.Dashboard.Model;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard.PrintWorst10PanelBase;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard.PrintServiceLevelWorst10Panel
{
    public class DrillDownPrintServiceLevelWorst10PanelDashboardDataSource : DashboardDataSource
    {
        public DrillDownPrintServiceLevelWorst10PanelDashboardDataSource(string lang, string userName) : base(lang, userName) { }

        public override string GetData(DataSourceRequest request)
        {
            var settings = JsonConvert.DeserializeObject<DrillDownPrintWorst10PanelSettings>(request.Settings);
            DateTime startDate;
            TimeFrequency timeFrequency;
            IEnumerable<StatusSummaryPerFrequency> summaries;
            IEnumerable<string> ranges;
            using (var provider = new NodeProvider())
            {
                // An unknown device id fails the whole request with an exception instead of
                // returning an empty list.
                if (provider.GetDevice(settings.DeviceId) == null)
                {
                    throw new ArgumentException("Invalid device id");
                }

                startDate = GetTableStartDate(provider);
                timeFrequency = TimeFrequency.CreateBy(settings.Frequency, startDate);
                summaries = provider.GetStatusSummariesByTimeSeries(settings.Frequency, settings.DeviceId, startDate);
            }
            // timePeriods and ranges come from the same reversed sequence, so index i of one
            // always names period i of the other; the loop depends on that pairing.
            var timePeriods = timeFrequency.MakeTimePeriods().Reverse();
            ranges = timePeriods.Select(x => timeFrequency.ToL10n(x));

            var result = new List<PrintCounterPanelData>();
            for (var i = 0; i < ranges.Count(); ++i)
            {
                // A period with no matching summary gives a null summary, which GetPercent turns
                // into zero for all five series.
                var summary = summaries.FirstOrDefault(x => x.Date == timePeriods.ElementAt(i));
                var criticalMinutes = new PrintCountData { Name = L10N.X("base", "report.status.summary.detail.type.LevelCriticalMinutes", Language), Value = GetPercent(summary, summary?.CriticalMinutes) };
                var errorMinutes = new PrintCountData { Name = L10N.X("base", "report.status.summary.detail.type.LevelErrorMinutes", Language), Value = GetPercent(summary, summary?.ErrorMinutes) };
                var warningMinutes = new PrintCountData { Name = L10N.X("base", "report.status.summary.detail.type.LevelWarningMinutes", Language), Value = GetPercent(summary, summary?.WarningMinutes) };
                var noneMinutes = new PrintCountData { Name = L10N.X("base", "report.status.summary.detail.type.LevelNoneMinutes", Language), Value = GetPercent(summary, summary?.NoneMinutes) };
                var unknownMinutes = new PrintCountData { Name = L10N.X("base", "report.status.summary.detail.type.LevelUnknownMinutes", Language), Value = GetPercent(summary, summary?.UnknownMinutes) };

                var data = new PrintCounterPanelData
                {
                    Name = ranges.ElementAt(i),
                    Series = new[] { criticalMinutes, errorMinutes, warningMinutes, noneMinutes, unknownMinutes }
                };
                result.Add(data);
            }
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Returns a fraction, not a percent: 30 minutes in a 1440-minute period gives about
        /// 0.0208. A missing summary or missing minute count gives 0.
        /// </summary>
        private double GetPercent(StatusSummaryPerFrequency summary, int? value)
        {
            if (summary == null || value == null)
            {
                return 0;
            }
            // The cast to double comes before the division, so the result keeps its fractional
            // part; a zero TotalMinutesInPeriod yields Infinity or NaN rather than throwing.
            return (double)(int)value / summary.TotalMinutesInPeriod;
        }

        /// <summary>
        /// Returns the later of the last daily status summary date and today's date, so a lagging
        /// summary table never moves the start before today.
        /// </summary>
        private static DateTime GetTableStartDate(NodeProvider provider)
        {
            var startDate = provider.GetLastDailyStatusSummaryDate();
            if (startDate < DateTime.Now.Date)
            {
                startDate = DateTime.Now.Date;
            }
            return startDate;
        }
    }
}
