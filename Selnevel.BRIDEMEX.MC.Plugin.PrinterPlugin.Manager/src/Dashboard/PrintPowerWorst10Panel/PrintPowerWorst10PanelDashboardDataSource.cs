/*
 * Builds data for a printer panel about power-status minutes, for two PowerSummaryType choices: no
 * response only, or no response plus down. GetSelector gives the base class an expression for each
 * device that sums the chosen minutes over its daily status rows in the period. GetData fetches
 * power summaries for each device from the NodeProvider, drops devices with no such minutes, and
 * serializes one entry per device to JSON. Both static tables are indexed by Settings.Type, so
 * they must cover the same types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard.PrintWorst10PanelBase;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard.PrintPowerWorst10Panel
{
    public class PrintPowerWorst10PanelDashboardDataSource : PrintWorst10PanelDashboardDataSourceBase<PrintPowerWorst10PanelSettings, PowerSummaryType>
    {
        #region Ctor

        public PrintPowerWorst10PanelDashboardDataSource(string lang, string userName)
            : base(lang, userName)
        {
        }
        #endregion

        #region Expression definitions

        /// <summary>
        /// Applied in memory to the provider's summaries in GetData. Any type missing here makes
        /// the indexer throw KeyNotFoundException.
        /// </summary>
        private static readonly IDictionary<PowerSummaryType, Func<PowerSummariesPerDeviceAndFrequency, long?>> SumFunctions = new Dictionary<PowerSummaryType, Func<PowerSummariesPerDeviceAndFrequency, long?>>
        {
            { PowerSummaryType.NoResponse, summary => summary.PowerNoResponseMinutes },
            { PowerSummaryType.NoResponseOrDown, summary => summary.PowerOffMinutes }
        };

        /// <summary>
        /// Embedded in a LINQ expression tree, so these must stay translatable by the query
        /// provider; ?? 0 keeps a null column from nulling the whole addition.
        /// </summary>
        private static readonly IDictionary<PowerSummaryType, Expression<Func<DeviceDailyStatusSummaryEntity, long?>>> SumExpressions = new Dictionary<PowerSummaryType, Expression<Func<DeviceDailyStatusSummaryEntity, long?>>>
        {
            { PowerSummaryType.NoResponse, summary => summary.StatusNoresponseMinutes ?? 0 },
            { PowerSummaryType.NoResponseOrDown, summary => (summary.StatusNoresponseMinutes ?? 0) + (summary.StatusDownMinutes ?? 0) }
        };
        #endregion

        protected override LambdaExpression GetSelector(DateTime begin, DateTime end)
        {
            // The period is passed through so the generated Where clause keeps only days in
            // [begin, end).
            return CreateQueryKeyCalculator(SumExpressions[Settings.Type], begin, end);
        }

        protected override string GetData(Query q, DateTime begin, DateTime end, Guid groupId, NodeProvider provider)
        {
            // A null value compares as false against 0, so devices whose minutes are null are
            // dropped along with zero; a null result from the provider leaves allSummaries null.
            var allSummaries = provider.GetPowerSummaryByDeviceAndFrequency(q, "Printer", begin, end, groupId)?.Where(s =>
            {
                var value = SumFunctions[Settings.Type](s);
                return value > 0;
            })?.ToList();

            // With no qualifying devices, the JSON returned is an empty array, "[]".
            if (allSummaries == null || !allSummaries.Any())
            {
                return JsonConvert.SerializeObject(new List<PrintCounterPanelData>());
            }

            return GenerateData(allSummaries, Settings.Type);
        }

        /// <summary>
        /// Builds the expression tree entity =&gt; entity.DailyStatuses.AsQueryable().Where(in
        /// period).Sum(calculatorExp) by hand, since a lambda written inline could not splice in
        /// calculatorExp.
        /// </summary>
        private static Expression<Func<DeviceBaseEntity, long?>> CreateQueryKeyCalculator(
            Expression<Func<DeviceDailyStatusSummaryEntity, long?>> calculatorExp, DateTime beginPeriod, DateTime endPeriod)
        {
            // function calcualtor => entity => entity.DailyStatuses.AsQueryable().Where(status => endPeriod > status.Date && status.Date >= beginPeriod).Sum(calculator);
            var parameterEntity = Expression.Parameter(typeof(DeviceBaseEntity), "entity");
            // Reflection picks the one Queryable overload of each method with these exact
            // parameter types: Sum over long?, Where with a plain bool predicate rather than the
            // indexed one, and AsQueryable for a generic IEnumerable; Single throws if that does
            // not match exactly one. Quote keeps the Where predicate as an expression tree, and
            // beginPeriod and endPeriod are captured as closure values.
            return Expression.Lambda<Func<DeviceBaseEntity, long?>>(
                Expression.Call(null, 
                    typeof(Queryable).GetMethods(BindingFlags.Static | BindingFlags.Public).Single(
                        m => m.Name == "Sum" && m.IsGenericMethodDefinition && m.IsStatic && m.GetGenericArguments().Length == 1 && m.GetParameters().Length == 2 && m.ReturnType == typeof(long?) && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(new[] { typeof(IQueryable<>).MakeGenericType(m.GetGenericArguments()[0]), typeof(Expression<>).MakeGenericType(typeof(Func<,>).MakeGenericType(m.GetGenericArguments()[0], typeof(long?))) })).MakeGenericMethod(typeof(DeviceDailyStatusSummaryEntity)),
                    Expression.Call(null, 
                        typeof(Queryable).GetMethods(BindingFlags.Static | BindingFlags.Public).Single(
                            m => m.Name == "Where" && m.IsGenericMethodDefinition && m.IsStatic && m.GetGenericArguments().Length == 1 && m.GetParameters().Length == 2 && m.ReturnType == typeof(IQueryable<>).MakeGenericType(m.GetGenericArguments()[0]) && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(new[] { typeof(IQueryable<>).MakeGenericType(m.GetGenericArguments()[0]), typeof(Expression<>).MakeGenericType(typeof(Func<,>).MakeGenericType(m.GetGenericArguments()[0], typeof(bool))) })).MakeGenericMethod(typeof(DeviceDailyStatusSummaryEntity)),
                        Expression.Call(
                            null,
                            typeof(Queryable).GetMethods(BindingFlags.Static | BindingFlags.Public).Single(
                                m => m.Name == "AsQueryable" && m.IsGenericMethodDefinition && m.IsStatic && m.GetGenericArguments().Length == 1 && m.GetParameters().Length == 1 && m.ReturnType == typeof(IQueryable<>).MakeGenericType(m.GetGenericArguments()[0]) && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(new[] { typeof(IEnumerable<>).MakeGenericType(m.GetGenericArguments()[0]) })).MakeGenericMethod(typeof(DeviceDailyStatusSummaryEntity)),
                            Expression.Property(parameterEntity, typeof(DeviceBaseEntity).GetProperty("DailyStatuses", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))),
                        Expression.Quote((Expression<Func<DeviceDailyStatusSummaryEntity, bool>>)(status => endPeriod > status.Date && status.Date >= beginPeriod))),
                calculatorExp),
                parameterEntity);
        }

        /// <summary>
        /// Produces one entry per device, in the order the summaries arrive.
        /// </summary>
        private string GenerateData(IEnumerable<PowerSummariesPerDeviceAndFrequency> summaries, PowerSummaryType stype)
        {
            var dataList = new List<PrintCounterPanelData>();
            summaries.ToList().ForEach(s =>
            {
                var data = new PrintCounterPanelData();
                // Joins id and name with no separator, so id "P01" and name "Lobby" give
                // "P01Lobby".
                data.Name = s.Device.DeviceId + s.Device.DeviceName;
                data.Series = GenerateDataSeries(s, stype);
                dataList.Add(data);
            });

            return JsonConvert.SerializeObject(dataList);
        }

        /// <summary>
        /// Each series value comes from GetCounter, given the device's total minutes in the period
        /// with each count.
        /// </summary>
        private List<PrintCountData> GenerateDataSeries(PowerSummariesPerDeviceAndFrequency deviceAndPowerSummaries, PowerSummaryType stype)
        {
            List<PrintCountData> seriesList = new List<PrintCountData>();
            var allPower = deviceAndPowerSummaries.TotalMinutesInPeriod;
            var noResponse = deviceAndPowerSummaries.PowerNoResponseMinutes;
            // Treats PowerOffMinutes as covering both states, so down alone is the rest: off 90
            // and no response 30 give down 60.
            var down = deviceAndPowerSummaries.PowerOffMinutes - deviceAndPowerSummaries.PowerNoResponseMinutes;
            // A type with no case here returns an empty series list.
            switch (stype)
            {
                case PowerSummaryType.NoResponse:
                    seriesList.Add(new PrintCountData(L10N.X("base", "report.status.summary.detail.type.PowerNoResponseMinutes", Language), GetCounter(noResponse, allPower)));
                    break;

                case PowerSummaryType.NoResponseOrDown:
                    seriesList.Add(new PrintCountData(L10N.X("base", "report.status.summary.detail.type.PowerNoResponseMinutes", Language), GetCounter(noResponse, allPower)));
                    seriesList.Add(new PrintCountData(L10N.X("base", "report.status.summary.detail.type.PowerDownMinutes", Language), GetCounter(down, allPower)));
                    break;
            }
            return seriesList;
        }
    }
}
