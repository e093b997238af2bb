/*
 * Builds the JSON for a printer counter dashboard panel, limited to what the requesting user's
 * regions allow. GetData derives a region filter and an end date, steps the end date back by the
 * requested offset, and checks the target group or region; a failed check returns an empty array.
 * Yearly grouped requests query three consecutive years, which CountersToGroupedPanelData turns
 * into twelve month entries. Other requests query one span and pass the summaries and localized
 * period labels to the colour or sides helper that PrintCounterType selects.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Dashboard;
using Selnevel.BRIDEMEX.MC.Dashboard.Model;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard.PrinterCounterPanel
{
    public class PrintCounterPanelDashboardDataSource : DashboardDataSource
    {
        public PrintCounterPanelDashboardDataSource(string lang, string userName) : base(lang, userName) { }

        public override string GetData(DataSourceRequest request)
        {
            var settings = JsonConvert.DeserializeObject<PrintCounterPanelSettings>(request.Settings);
            DateTime endDate;
            IEnumerable<DeviceCounterSummaryByFreqency> deviceCounterSummaries;
            IEnumerable<DateTime> timePeriods;
            IEnumerable<string> timePeriodsL10n;
            using (var provider = new NodeProvider())
            {
                var regionInfo = provider.GetUserRegionInfo(Username);
                var regionFilter = RegionUtils.GetRegionFilter(regionInfo);
                // A user with no usable region filter sees nothing, before any other setting is
                // looked at.
                if (RegionUtils.IsFilterEmpty(regionFilter))
                {
                    return JsonConvert.SerializeObject(Array.Empty<PrintCounterPanelData>());
                }

                // The end date is never earlier than the current time; a last counter date later
                // than now takes precedence.
                endDate = PrintDashboardHelper.Max(provider.GetLastDailyCounterDate(), DateTime.Now);

                // Grouped yearly mode ignores the offset and ends on the last day of the end
                // date's year, so the years queried below are whole years.
                if (settings.Frequency == Frequency.Yearly && settings.PrintCounterType == PrintCounterType.Grouped)
                {
                    settings.Offset = 0;
                    endDate = new DateTime(endDate.Year, 12, 31); //Always Get Latest Available Whole Year
                }

                // Each pass sets endDate to the day before the lower date of the period containing
                // it, which moves it back one period for each unit of Offset.
                for (var i = 0; i < settings.Offset; ++i)
                {
                    endDate = TimeFrequency.CreateBy(settings.Frequency, endDate).LowerDate().AddDays(-1);
                }

                var deviceGroupId = settings.DeviceGroupId;
                var typeId = provider.GetTypeOf(deviceGroupId);
                if (!DeviceHelper.IsValidId(typeId))
                {
                    return JsonConvert.SerializeObject(Array.Empty<PrintCounterPanelData>()); //No Permission
                }

                // For a region, the user must hold that region. The id then moves from
                // deviceGroupId into the region filter, so the query filters by region rather than
                // by group.
                if (typeId == NodeProvider.TypeOfId.Region)
                {
                    if (!RegionUtils.RegionInUserRegions(deviceGroupId, regionInfo, provider))
                    {
                        return JsonConvert.SerializeObject(Array.Empty<PrintCounterPanelData>()); //No Permission
                    }

                    deviceGroupId = Guid.Empty;
                    regionFilter = RegionUtils.MergeRegionFilter(regionFilter, new Guid[] { settings.DeviceGroupId });
                }

                if (settings.Frequency == Frequency.Yearly && settings.PrintCounterType == PrintCounterType.Grouped)
                {
                    var startYear = endDate.Year;
                    var counters = new List<IEnumerable<DeviceCounterSummaryByFreqency>>();
                    // With end year Y, the passes query Y, Y-1 and Y-2. startYear is set before
                    // each step back, so it ends as Y-2, the earliest year.
                    for (var i = 0; i < 3; ++i) //Query 3 Years Data
                    {
                        // An empty DeviceId means a group or region query over printers; otherwise
                        // only that device's summaries are read. ToList runs the query while the
                        // provider is still open.
                        deviceCounterSummaries = settings.DeviceId == Guid.Empty
                            ? provider.GetCounterSummariesByFrequency("Printer", settings.Frequency, endDate, deviceGroupId, regionFilter == null ? null : new[] { regionFilter }).ToList()
                            : provider.GetCounterSummariesOfDeviceByFrequency(settings.DeviceId, settings.Frequency, endDate).ToList();

                        counters.Add(deviceCounterSummaries);
                        startYear = endDate.Year;
                        endDate = TimeFrequency.CreateBy(settings.Frequency, endDate).LowerDate().AddDays(-1);
                    }

                    // After the reverse, counters[0] holds year startYear, which matches the years
                    // array built in CountersToGroupedPanelData.
                    counters.Reverse(); //From Earlier Year To Later Year
                    return JsonConvert.SerializeObject(CountersToGroupedPanelData(counters, startYear));
                }
                deviceCounterSummaries = settings.DeviceId == Guid.Empty
                    ? provider.GetCounterSummariesByFrequency("Printer", settings.Frequency, endDate, deviceGroupId, regionFilter == null ? null : new[] { regionFilter }).ToList()
                     : provider.GetCounterSummariesOfDeviceByFrequency(settings.DeviceId, settings.Frequency, endDate).ToList();
            }

            var timeFrequency = TimeFrequency.CreateBy(settings.Frequency, endDate);
            timePeriods = timeFrequency.MakeTimePeriods().Reverse();
            timePeriodsL10n = timePeriods.Select(x => timeFrequency.ToL10n(x));

            // Only the colour and sides types are drawn here; any other type falls through to the
            // empty array below.
            if (settings.PrintCounterType == PrintCounterType.ColorVsWhiteBlack)
            {
                return JsonConvert.SerializeObject(PrintDashboardHelper.MakeColorData(timePeriods, timePeriodsL10n, deviceCounterSummaries, Language));
            }
            if (settings.PrintCounterType == PrintCounterType.OneSideVsTwoSides)
            {
                return JsonConvert.SerializeObject(PrintDashboardHelper.MakeSideData(timePeriods, timePeriodsL10n, deviceCounterSummaries, Language));
            }
            return JsonConvert.SerializeObject(Array.Empty<PrintCounterPanelData>()); //Invalid
        }

        /// <summary>
        /// Produces twelve entries, one per month, each holding one count per year in counters; a
        /// year with no summary for that month counts as 0.
        /// </summary>
        private IEnumerable<PrintCounterGroupedPanelData> CountersToGroupedPanelData(
            List<IEnumerable<DeviceCounterSummaryByFreqency>> counters,
            int year)
        {
            var ci = new CultureInfo(Language ?? "");
            // The year 2000 serves only to format month names in the request's culture; any year
            // gives the same name for a month.
            var months = Enumerable.Range(1, 12)
                .Select(m => (new DateTime(2000, m, 1)).ToString("MMMM", ci))
                .ToArray();

            var years = Enumerable.Range(year, counters.Count).ToArray();
            var list = new List<PrintCounterGroupedPanelData>();
            for (var m = 0; m < months.Length; ++m)
            {
                var series = new PrintCountGroupedData[years.Length];
                for (var y = 0; y < series.Length; ++y)
                {
                    // The match checks both the year and the month of StartDate, so a summary from
                    // another year in the same list is never picked.
                    var counter = counters.ElementAt(y)
                        .FirstOrDefault(s => s.StartDate.Year == years[y] && s.StartDate.Month == m + 1);

                    series[y] = new PrintCountGroupedData
                    {
                        Year = years[y].ToString(),
                        Count = counter?.C00 ?? 0
                    };
                }

                var data = new PrintCounterGroupedPanelData
                {
                    Month = months[m],
                    Series = series
                };

                list.Add(data);
            }
            return list;
        }
    }
}
