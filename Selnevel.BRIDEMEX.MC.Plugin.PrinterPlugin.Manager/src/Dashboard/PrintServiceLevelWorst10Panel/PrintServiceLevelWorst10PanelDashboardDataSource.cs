/*
 * Builds the data for a dashboard panel that lists printers by how many minutes they spent at
 * service-call, error or warning status in a period. The panel's setting chooses a
 * StatusSummaryType. That type picks a per-day summing expression, which becomes a per-device
 * selector, and a per-device function that drops devices with no minutes at the chosen levels. The
 * remaining devices become named series of minutes per level, returned as JSON. GetSelector and
 * GetData override base-class hooks, and Settings, Language and GetCounter come from the base
 * class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard.PrintWorst10PanelBase;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard.PrintServiceLevelWorst10Panel {
    public class PrintServiceLevelWorst10PanelDashboardDataSource : PrintWorst10PanelDashboardDataSourceBase<PrintServiceLevelWorst10PanelSettings, StatusSummaryType> {
        /// <summary>
        /// Per-day minutes to add up for each type. A null level column counts as zero, because one
        /// null in a lifted sum would otherwise make the whole sum null. For a day with critical
        /// 10, error null and warning 5, the three types give 10, 10 and 15. These are kept as
        /// expression trees so CreateQueryKeyCalculator can splice them into a query.
        /// </summary>
        private static readonly IDictionary<StatusSummaryType, System.Linq.Expressions.Expression<Func<DeviceDailyStatusSummaryEntity, long?>>> SumExpressions =
                    new Dictionary<StatusSummaryType, System.Linq.Expressions.Expression<Func<DeviceDailyStatusSummaryEntity, long?>>>{
                        {StatusSummaryType.ServiceCall,
                            (summary => summary.LevelCriticalMinutes ?? 0)},
                        {StatusSummaryType.ServiceCallOrError,
                            (summary => (summary.LevelCriticalMinutes ?? 0) + (summary.LevelErrorMinutes ?? 0))},
                        {StatusSummaryType.ServiceCallOrErrorOrWarning,
                            (summary => (summary.LevelCriticalMinutes ?? 0) +(summary.LevelErrorMinutes ?? 0) + (summary.LevelWarningMinutes ?? 0))}
                    };

        /// <summary>
        /// Per-device values that GetData uses to keep only devices with minutes at the chosen
        /// levels. Each type reads one field rather than a sum. GenerateDataSeries treats these
        /// fields as running totals, with error including critical and warning including error, so
        /// one field already covers every level up to the chosen one. A type missing from this
        /// dictionary makes the lookup throw KeyNotFoundException.
        /// </summary>
        private static readonly IDictionary<StatusSummaryType, Func<StatusSummariesPerDeviceAndFrequency, long?>> SumFunctions =
            new Dictionary<StatusSummaryType, Func<StatusSummariesPerDeviceAndFrequency, long?>>{
                {StatusSummaryType.ServiceCall, (summary => (long)summary.LevelCriticalMinutes)},
                {StatusSummaryType.ServiceCallOrError, (summary => (long)summary.LevelErrorMinutes)},
                {StatusSummaryType.ServiceCallOrErrorOrWarning, (summary => (long)summary.LevelWarningMinutes)}
            };
   
        public PrintServiceLevelWorst10PanelDashboardDataSource(string lang, string userName) : base(lang, userName) {
        }

        /// <summary>
        /// Wraps the summing expression for the configured type into a selector over a whole
        /// device, limited to the half-open period from begin up to but not including end.
        /// </summary>
        protected override System.Linq.Expressions.LambdaExpression GetSelector(DateTime begin, DateTime end) {
            return CreateQueryKeyCalculator(SumExpressions[Settings.Type], begin, end);
        }

        protected override string GetData(Query q, DateTime begin, DateTime end, Guid groupId, NodeProvider provider) {
            // If the provider returns null, the null-conditional yields a null list instead of
            // throwing. The > 0 filter drops devices with no minutes at the chosen levels, so they
            // never reach the panel.
            var summaries = provider.GetStatusSummaryByDeviceAndFrequency(q,"Printer", begin, end, groupId)?.Where(s => SumFunctions[Settings.Type](s) > 0).ToList();
            // Missing and empty results both serialize to an empty JSON array rather than null.
            if (summaries == null || !summaries.Any()) {
                return JsonConvert.SerializeObject(new List<PrintCounterPanelData>());
            }
            return GenerateData(summaries, Settings.Type);
        }

        /// <summary>
        /// Builds entity =&gt; entity.DailyStatuses.AsQueryable().Where(in
        /// period).Sum(calculatorExp) by hand. calculatorExp is chosen at run time and must be
        /// embedded as a tree rather than invoked.
        /// </summary>
        private static System.Linq.Expressions.Expression<Func<DeviceBaseEntity, long?>> CreateQueryKeyCalculator(System.Linq.Expressions.Expression<Func<DeviceDailyStatusSummaryEntity, long?>> calculatorExp, DateTime beginPeriod,
                DateTime endPeriod) {
            var entity = System.Linq.Expressions.Expression.Parameter(typeof (DeviceBaseEntity), "entity");
            // Reflection finds the single generic Queryable.Sum overload that takes IQueryable<T>
            // and Expression<Func<T, long?>> and returns long?. Single throws if no overload or
            // more than one matches, so every condition in this filter is needed.
            var sum = typeof (Queryable)
                    .GetMethods()
                    .Single(m => m.Name == "Sum"
                                 && m.IsGenericMethodDefinition
                                 && m.IsStatic == true
                                 && m.GetGenericArguments().Length == 1
                                 && m.GetParameters().Length == 2
                                 && m.ReturnType == typeof (long?)
                                 && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(
                                     new[] {
                                         typeof(IQueryable<>).MakeGenericType(m.GetGenericArguments()[0]),
                                         typeof(System.Linq.Expressions.Expression<>)
                                             .MakeGenericType(typeof(Func<,>)
                                             .MakeGenericType(m.GetGenericArguments()[0],
                                                 typeof(long?)))
                                     })).MakeGenericMethod(typeof (DeviceDailyStatusSummaryEntity));

            // The same search for Where with a Func<T, bool> predicate. The parameter-type check
            // rules out the overload whose predicate also takes an index.
            var where = typeof (Queryable)
                    .GetMethods()
                    .Single(m => m.Name == "Where"
                                 && m.IsGenericMethodDefinition
                                 && m.IsStatic == true
                                 && m.GetGenericArguments().Length == 1
                                 && m.GetParameters().Length == 2
                                 && m.ReturnType == typeof(IQueryable<>).MakeGenericType(m.GetGenericArguments()[0])
                                 && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(
                                     new[] {
                                         typeof(IQueryable<>).MakeGenericType(m.GetGenericArguments()[0]),
                                         typeof(System.Linq.Expressions.Expression<>)
                                             .MakeGenericType(typeof(Func<,>)
                                             .MakeGenericType(m.GetGenericArguments()[0],
                                                 typeof(bool)))
                                     })).MakeGenericMethod(typeof(DeviceDailyStatusSummaryEntity));

            // IsGenericMethodDefinition excludes the non-generic AsQueryable(IEnumerable)
            // overload. The result lets the Queryable Where and Sum accept the DailyStatuses
            // collection.
            var asQueryable = typeof (Queryable)
                    .GetMethods()
                    .Single(m => m.Name == "AsQueryable"
                                 && m.IsGenericMethodDefinition
                                 && m.IsStatic == true
                                 && m.GetGenericArguments().Length == 1
                                 && m.GetParameters().Length == 1
                                 && m.ReturnType == typeof(IQueryable<>).MakeGenericType(m.GetGenericArguments()[0])
                                 && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(
                                     new[] {
                                         typeof(IEnumerable<>).MakeGenericType(m.GetGenericArguments()[0])
                                     })).MakeGenericMethod(typeof(DeviceDailyStatusSummaryEntity));

            // Quote wraps the predicate and the calculator because Queryable methods take
            // Expression arguments. With begin on the 1st and end on the 8th, days 1 to 7 count
            // and day 8 does not. The inner lambda captures beginPeriod and endPeriod, so each
            // call yields a selector tied to its own period.
            return System.Linq.Expressions.Expression.Lambda<Func<DeviceBaseEntity, long?>>(
                System.Linq.Expressions.Expression.Call(null, sum,
                    System.Linq.Expressions.Expression.Call(null, where,
                        System.Linq.Expressions.Expression.Call(null, asQueryable,
                            System.Linq.Expressions.Expression.Property(entity,
                                typeof(DeviceBaseEntity).GetProperty("DailyStatuses"))),
                        System.Linq.Expressions.Expression.Quote((System.Linq.Expressions.Expression<Func<DeviceDailyStatusSummaryEntity, bool>>)(status => endPeriod > status.Date && status.Date >= beginPeriod))),
                    System.Linq.Expressions.Expression.Quote(calculatorExp)), entity);
        }

        /// <summary>
        /// Emits one entry per device, in input order.
        /// </summary>
        private string GenerateData(IEnumerable<StatusSummariesPerDeviceAndFrequency> summaries, StatusSummaryType stype) {
            List<PrintCounterPanelData> dataList = new List<PrintCounterPanelData>(); 
            summaries.ToList().ForEach(s => {
                var data = new PrintCounterPanelData();
                // Id and name are joined with no separator, so P01 and Lobby give P01Lobby.
                data.Name = s.Device.DeviceId + s.Device.DeviceName;
                data.Series = GenerateDataSeries(s, stype);
                dataList.Add(data);
            });
            return JsonConvert.SerializeObject(dataList);
        }

        /// <summary>
        /// Turns the running totals back into separate bands: critical 30, error 50 and warning 80
        /// become bands of 30, 20 and 30. Each band is passed to GetCounter with the period's total
        /// minutes. The three types add one, two and three localized entries respectively.
        /// </summary>
        private List<PrintCountData> GenerateDataSeries(StatusSummariesPerDeviceAndFrequency deviceAndStatusSummaries, StatusSummaryType stype) {
            List<PrintCountData> result = new List<PrintCountData>();
            var totalMinutes = deviceAndStatusSummaries.TotalMinutesInPeriod;
            var criticalMinutes = deviceAndStatusSummaries.LevelCriticalMinutes;
            var errorMinutes = deviceAndStatusSummaries.LevelErrorMinutes - deviceAndStatusSummaries.LevelCriticalMinutes;
            var warningMinutes = deviceAndStatusSummaries.LevelWarningMinutes - deviceAndStatusSummaries.LevelErrorMinutes;
            
            switch (stype) {
                case StatusSummaryType.ServiceCall:
                    result.Add(new PrintCountData(L10N.X("base", "report.status.summary.detail.type.LevelCriticalMinutes",Language),GetCounter(criticalMinutes, totalMinutes)));
                    break;
                case StatusSummaryType.ServiceCallOrError:
                    result.Add(new PrintCountData(L10N.X("base", "report.status.summary.detail.type.LevelCriticalMinutes", Language), GetCounter(criticalMinutes, totalMinutes)));
                    result.Add(new PrintCountData(L10N.X("base", "report.status.summary.detail.type.LevelErrorMinutes", Language), GetCounter(errorMinutes, totalMinutes)));
                    break;
                case StatusSummaryType.ServiceCallOrErrorOrWarning:
                    result.Add(new PrintCountData(L10N.X("base", "report.status.summary.detail.type.LevelCriticalMinutes", Language), GetCounter(criticalMinutes, totalMinutes)));
                    result.Add(new PrintCountData(L10N.X("base", "report.status.summary.detail.type.LevelErrorMinutes", Language), GetCounter(errorMinutes, totalMinutes)));
                    result.Add(new PrintCountData(L10N.X("base", "report.status.summary.detail.type.LevelWarningMinutes", Language), GetCounter(warningMinutes, totalMinutes)));
                    break;
                // Any other type yields an empty series.
                default:
                    break;
            }
            return result;
        }
    }
}
