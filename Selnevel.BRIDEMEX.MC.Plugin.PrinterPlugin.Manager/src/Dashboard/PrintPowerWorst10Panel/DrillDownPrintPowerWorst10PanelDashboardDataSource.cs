/*
 * Builds the JSON for one device's drill-down power panel. The settings give a device and a
 * frequency. The device is checked, a start date is picked, and the power summaries are loaded,
 * all while one NodeProvider is open. For each time period of the frequency, the code emits one
 * element named by its localized label. Each element holds five series, and each series value is a
 * share of that period's total minutes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Dashboard;
using Selnevel.BRIDEMEX.MC.Dashboard.Model;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard.PrintWorst10PanelBase;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard.PrintPowerWorst10Panel
{
    public class DrillDownPrintPowerWorst10PanelDashboardDataSource : DashboardDataSource
    {
        public DrillDownPrintPowerWorst10PanelDashboardDataSource(string lang, string userName)
            : base(lang, userName)
        {
        }
        public override string GetData(DataSourceRequest request)
        {
            var settings = JsonConvert.DeserializeObject<DrillDownPrintWorst10PanelSettings>(request.Settings);
            TimeFrequency timeFrequency;
            DateTime requestDate;
            IEnumerable<PowerSummaryPerFrequency> summaries;
            IEnumerable<string> timePeriodStrings;

            using (var nodeProvider = new NodeProvider())
            {
                // An unknown device id stops the request before any summaries are read.
                if (nodeProvider.GetDevice(settings.DeviceId) == null)
                {
                    throw new ArgumentException("Invalid device id");
                }

                // The same start date drives both the period list and the summary query, so their
                // dates can be matched below.
                requestDate = GetTableStartDate(nodeProvider);
                timeFrequency = TimeFrequency.CreateBy(settings.Frequency, requestDate);

                summaries = nodeProvider.GetPowerSummariesByTimeSeries(settings.Frequency, settings.DeviceId, requestDate);
            }

            // The labels are projected from this reversed sequence, so index i addresses the same
            // period in both sequences.
            var timePeriods = timeFrequency.MakeTimePeriods().Reverse();
            timePeriodStrings = timePeriods.Select(x => timeFrequency.ToL10n(x));

            var result = new List<PrintCounterPanelData>();

            for (int i = 0; i < timePeriodStrings.Count(); i++)
            {
                // Matching is by exact date equality. A period with no summary yields null, and
                // GetPercent then turns every series for that period into 0.
                var currentPeriodSummary = summaries.FirstOrDefault(x => x.Date == timePeriods.ElementAt(i));

                PrintCountData counterValues_NoResponse = new PrintCountData() { Name = L10N.X("base", "report.status.summary.detail.type.PowerNoResponseMinutes", Language), Value = GetPercent(currentPeriodSummary, currentPeriodSummary?.NoResponseMinutes) };
                PrintCountData counterValues_PowerDown = new PrintCountData() { Name = L10N.X("base", "report.status.summary.detail.type.PowerDownMinutes", Language), Value = GetPercent(currentPeriodSummary, currentPeriodSummary?.PowerDownMinutes) };
                PrintCountData counterValues_PowerUp = new PrintCountData() { Name = L10N.X("base", "report.status.summary.detail.type.PowerUpMinutes", Language), Value = GetPercent(currentPeriodSummary, currentPeriodSummary?.PowerUpMinutes) };
                PrintCountData counterValues_Conflict = new PrintCountData() { Name = L10N.X("base", "report.status.summary.detail.type.PowerConflictMinutes", Language), Value = GetPercent(currentPeriodSummary, currentPeriodSummary?.ConflictMinutes) };
                PrintCountData counterValues_Unknown = new PrintCountData() { Name = L10N.X("base", "report.status.summary.detail.type.PowerUnknownMinutes", Language), Value = GetPercent(currentPeriodSummary, currentPeriodSummary?.UnknownMinutes) };

                // The series always come in the fixed order of no response, power down, power up,
                // conflict and unknown, each with its localized name.
                var dataElement = new PrintCounterPanelData
                {
                    Name = timePeriodStrings.ElementAt(i),
                    Series = new PrintCountData[]
                    {
                            counterValues_NoResponse,
                            counterValues_PowerDown,
                            counterValues_PowerUp,
                            counterValues_Conflict,
                            counterValues_Unknown,
                    },
                };
                result.Add(dataElement);
            }
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// The result is a fraction rather than a value scaled by 100. For example, 30 minutes in a
        /// 1440-minute period gives about 0.0208. A missing summary or a missing minute count gives
        /// 0.
        /// </summary>
        private double GetPercent(PowerSummaryPerFrequency summary, int? value)
        {
            if (summary == null || !value.HasValue)
                return 0;

            return (double)value.Value / (double)summary.TotalMinutesInPeriod;
        }

        private static DateTime GetTableStartDate(NodeProvider provider)
        {
            var result = provider.GetLastDailyStatusSummaryDate();
            // The start date is the later of the last daily summary date and today. If the last
            // summary is from yesterday, today's date is used.
            if (result < DateTime.Now.Date)
                result = DateTime.Now.Date;
            return result;
        }
    }
}
