/*
 * Turns raw print counters into two-series chart data for dashboard panels, and works out the
 * calendar window for a reporting frequency. Each public MakeColorData or MakeSideData overload
 * looks up two localized series labels through L10N.X for the given language. It then passes a
 * getter for the second series to a converter. Every converter emits one item per counter or per
 * column title: the second series gets the getter's value and the first gets the total minus it,
 * so the two always add up to the total. Three input shapes are handled: named counter totals,
 * CounterByDate timelines and DeviceCounterSummaryByFreqency timelines, and no state is shared
 * between calls.
 */
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard
{
    public static class PrintDashboardHelper
    {
        /// <summary>
        /// Returns left when the two values are equal; DateTime comparison looks only at ticks, not
        /// at Kind.
        /// </summary>
        public static DateTime Max(DateTime left, DateTime right)
        {
            return left >= right ? left : right;
        }

        /// <summary>
        /// Returns the start of the period containing date and the start of the next period; the
        /// time of day is dropped, and the new values have DateTimeKind.Unspecified.
        /// </summary>
        public static Tuple<DateTime, DateTime> GetRange(DateTime date, Frequency frequency)
        {
            DateTime startDate, endDate;
            switch (frequency)
            {
                case Frequency.Daily:
                    startDate = new DateTime(date.Date.Year, date.Date.Month, date.Date.Day, 0, 0, 0);
                    endDate = startDate.AddDays(1);
                    break;
                case Frequency.Weekly:
                    // DayOfWeek counts Sunday as 0, so weeks begin on Sunday: a Wednesday at 15:30
                    // steps back 3 days, is cut to Sunday 00:00, and the range ends at the
                    // following Sunday 00:00.
                    startDate = date.AddDays(0 - (int)date.DayOfWeek);
                    startDate = new DateTime(startDate.Date.Year, startDate.Date.Month, startDate.Date.Day, 0, 0, 0);
                    endDate = startDate.AddDays(7);
                    break;
                case Frequency.Monthly:
                    startDate = new DateTime(date.Date.Year, date.Date.Month, 1, 0, 0, 0); ;
                    endDate = startDate.AddMonths(1);
                    break;
                // Any Frequency other than Daily, Weekly or Monthly lands here and gives January 1
                // of the date's year through January 1 of the next year.
                default:
                    startDate = new DateTime(date.Date.Year, 1, 1, 0, 0, 0);
                    endDate = startDate.AddYears(1);
                    break;
            }
            return new Tuple<DateTime, DateTime>(startDate, endDate);
        }

        /// <summary>
        /// Builds one item per counter, named by c.Name, and evaluates the getter twice per
        /// counter, once for each series.
        /// </summary>
        public static IEnumerable<PrintCounterPanelData> ConvertCountersToPanelData(
            IEnumerable<PrintCountTotalDuplexColorData> counters,
            string name1,
            string name2,
            Func<PrintCountTotalDuplexColorData, long> data2Getter)
        {
            var result = new List<PrintCounterPanelData>();
            foreach (var c in counters)
            {
                var data2 = new PrintCountData() { Name = name2, Value = data2Getter(c) };
                // The first series is the remainder: with C00 = 100 and a getter giving 60, the
                // series are 40 and 60.
                var data1 = new PrintCountData() { Name = name1, Value = c.C00 - data2Getter(c) };
                var item = new PrintCounterPanelData()
                {
                    Name = c.Name,
                    Series = new[] { data1, data2 }
                };

                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// The second series takes C03 under the white.black label, and the first takes C00 minus
        /// C03 under the color label.
        /// </summary>
        public static IEnumerable<PrintCounterPanelData> MakeColorData(IEnumerable<PrintCountTotalDuplexColorData> counters, string lang)
        {
            var data1name = L10N.X("printer", "print-counter-panel.counter.color", lang);
            var data2name = L10N.X("printer", "print-counter-panel.counter.white.black", lang);
            return ConvertCountersToPanelData(counters, data1name, data2name, c => c.C03);
        }

        public static IEnumerable<PrintCounterPanelData> MakeSideData(IEnumerable<PrintCountTotalDuplexColorData> counters, string lang)
        {
            var data1name = L10N.X("printer", "print-counter-panel.counter.one.side", lang);
            var data2name = L10N.X("printer", "print-counter-panel.counter.two.sides", lang);
            // C09 is doubled before the subtraction: with C00 = 100 and C09 = 30, the two.sides
            // series is 60 and the one.side series is 40.
            return ConvertCountersToPanelData(counters, data1name, data2name, c => c.C09 * 2);
        }

        /// <summary>
        /// Walks the column titles by index and pairs each one with the period at the same index,
        /// so timePeriods needs at least as many elements as counterColumnTitles or ElementAt
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private static IEnumerable<PrintCounterPanelData> ConvertCounterTimelineToPanelData(
            IEnumerable<DateTime> timePeriods,
            IEnumerable<string> counterColumnTitles,
            IEnumerable<CounterByDate> countersByTimeSeries,
            string data1name,
            string data2name,
            Func<CounterByDate, long> data2Getter)
        {
            var result = new List<PrintCounterPanelData>();
            for (int i = 0; i < counterColumnTitles.Count(); i++)
            {
                // Needs an exact DateTime match on Date; if several entries share a date the first
                // wins, and no match leaves counter null.
                var counter = countersByTimeSeries.FirstOrDefault(x => x.Date == timePeriods.ElementAt(i));
                var data2 = data2Getter(counter);
                // Count index 0 is the total. A null counter, a null Count or a list too short
                // each give 0 here, so an unmatched period shows zero in both series as long as
                // the getter also returns 0.
                var data1 = (counter?.Count?.ElementAtOrDefault(0) ?? 0) - data2;
                var data1Value = new PrintCountData() { Name = data1name, Value = data1 };
                var data2Value = new PrintCountData() { Name = data2name, Value = data2 };
                var item = new PrintCounterPanelData()
                {
                    Name = counterColumnTitles.ElementAt(i),
                    Series = new[] { data1Value, data2Value }
                };

                result.Add(item);
            }

            return result;
        }

        public static IEnumerable<PrintCounterPanelData> MakeColorData(
            IEnumerable<DateTime> timePeriods,
            IEnumerable<string> counterColumnTitles,
            IEnumerable<CounterByDate> countersByTimeSeries,
            string lang)
        {
            var data1name = L10N.X("printer", "print-counter-panel.counter.color", lang);
            var data2name = L10N.X("printer", "print-counter-panel.counter.white.black", lang);
            // The getter has to accept a null counter because this converter passes unmatched
            // periods straight to it; a missing index 3 falls back to 0.
            return ConvertCounterTimelineToPanelData(timePeriods, counterColumnTitles, countersByTimeSeries, data1name, data2name, c => c?.Count?.ElementAtOrDefault(3) ?? 0);
        }

        public static IEnumerable<PrintCounterPanelData> MakeSideData(
            IEnumerable<DateTime> timePeriods,
            IEnumerable<string> counterColumnTitles,
            IEnumerable<CounterByDate> countersByTimeSeries,
            string lang)
        {
            var data1name = L10N.X("printer", "print-counter-panel.counter.one.side", lang);
            var data2name = L10N.X("printer", "print-counter-panel.counter.two.sides", lang);
            // Uses the same null-safe pattern with Count index 9 doubled, so a gap in the timeline
            // yields 0 for both series.
            return ConvertCounterTimelineToPanelData(timePeriods, counterColumnTitles, countersByTimeSeries, data1name, data2name, c => (c?.Count?.ElementAtOrDefault(9) ?? 0) * 2);
        }

        /// <summary>
        /// Does the same index-aligned walk as the CounterByDate variant, but matches on StartDate
        /// and does the null check itself, so valueGetter only ever sees a found summary.
        /// </summary>
        private static IEnumerable<PrintCounterPanelData> ConvertCounterTimelineToPanelData(
            IEnumerable<DateTime> timePeriods,
            IEnumerable<string> counterColumnTitles,
            IEnumerable<DeviceCounterSummaryByFreqency> countersByTimeSeries,
            string data1name,
            string data2name,
            Func<DeviceCounterSummaryByFreqency, long> valueGetter)
        {
            var result = new List<PrintCounterPanelData>();
            for (int i = 0; i < counterColumnTitles.Count(); i++)
            {
                var counter = countersByTimeSeries.FirstOrDefault(x => x.StartDate == timePeriods.ElementAt(i));
                // An unmatched period gives 0 for both series instead of calling the getter.
                var data2 = counter == null ? 0 : valueGetter(counter);
                var data1 = counter == null ? 0 : counter.C00 - data2;
                var data1Value = new PrintCountData() { Name = data1name, Value = data1 };
                var data2Value = new PrintCountData() { Name = data2name, Value = data2 };
                var item = new PrintCounterPanelData()
                {
                    Name = counterColumnTitles.ElementAt(i),
                    Series = new[] { data1Value, data2Value }
                };

                result.Add(item);
            }

            return result;
        }

        public static IEnumerable<PrintCounterPanelData> MakeColorData(
            IEnumerable<DateTime> timePeriods,
            IEnumerable<string> counterColumnTitles,
            IEnumerable<DeviceCounterSummaryByFreqency> counters,
            string lang)
        {
            var data1name = L10N.X("printer", "print-counter-panel.counter.color", lang);
            var data2name = L10N.X("printer", "print-counter-panel.counter.white.black", lang);
            // The lambda can read s.C03 directly, because the converter never calls it with null.
            return ConvertCounterTimelineToPanelData(timePeriods, counterColumnTitles, counters, data1name, data2name, s => s.C03);
        }

        public static IEnumerable<PrintCounterPanelData> MakeSideData(
            IEnumerable<DateTime> timePeriods,
            IEnumerable<string> counterColumnTitles,
            IEnumerable<DeviceCounterSummaryByFreqency> counters,
            string lang)
        {
            var data1name = L10N.X("printer", "print-counter-panel.counter.one.side", lang);
            var data2name = L10N.X("printer", "print-counter-panel.counter.two.sides", lang);
            return ConvertCounterTimelineToPanelData(timePeriods, counterColumnTitles, counters, data1name, data2name, s => s.C09 * 2);
        }
    }
}
