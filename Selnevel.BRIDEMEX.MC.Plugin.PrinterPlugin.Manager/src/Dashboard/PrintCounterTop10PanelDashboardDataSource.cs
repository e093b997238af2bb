/*
 * Builds the JSON for a dashboard panel that ranks up to ten printers by a summed daily counter
 * over a period. It then splits their counts into either color versus black-and-white data or
 * one-sided versus two-sided data. GetData reads the panel settings and limits the device query to
 * the user's regions, and to one region when the chosen group is a region. It then asks
 * NodeProvider for counter summaries ordered by a "sum" selector. CreateQueryKeyCalculator builds
 * that selector as an expression tree that adds up each device's C00 daily counters inside the
 * period GetPeriod returns. A rejected request gives an empty JSON array rather than an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Dashboard;
using Selnevel.BRIDEMEX.MC.Dashboard.Model;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard
{
    public class PrintCounterTop10PanelDashboardDataSource : DashboardDataSource
    {
        /// <summary>
        /// Links the query's sort to the selector registered under the same name in GetData, so
        /// both must use this value.
        /// </summary>
        private const string KeySort = "sum";
        public PrintCounterTop10PanelDashboardDataSource(string lang, string userName) : base(lang, userName)
        {
        }

        public override string GetData(DataSourceRequest request)
        {
            var setting = JsonConvert.DeserializeObject<PrintCounterTop10PanelSettings>(request.Settings);
            var now = setting.LocalTime;

            // Drops the time of day so GetPeriod works from midnight of the local date; for
            // example, 14:35 on a given day becomes 00:00 of that day.
            now = new DateTime(now.Date.Year, now.Date.Month, now.Date.Day, 0, 0, 0);

            // The provider is disposed when this block ends, so every query and every enumeration
            // of its results happens inside it.
            using (var provider = new NodeProvider())
            {
                var userRegion = provider.GetUserRegionInfo(Username);
                var q = userRegion.GenerateQueryByUserRegion();
                // A user whose region filter is empty sees nothing, and no device query is run.
                if (RegionUtils.IsFilterEmpty(q.GetRegionFilterInQuery()))
                {
                    return JsonConvert.SerializeObject(Array.Empty<PrintCounterPanelData>());
                }

                var deviceGroupId = setting.DeviceGroupId;
                var typeOfType = provider.GetTypeOf(deviceGroupId);
                // An id that resolves to no valid kind of node gives an empty result.
                if (!DeviceHelper.IsValidId(typeOfType))
                {
                    return JsonConvert.SerializeObject(Array.Empty<PrintCounterPanelData>());
                }

                // For a region, the access check comes first. The group id is then cleared and the
                // region is merged into the query's region filter, so the summary call filters by
                // region instead of by group.
                if (typeOfType == NodeProvider.TypeOfId.Region)
                {
                    if (!RegionUtils.RegionInUserRegions(deviceGroupId, userRegion, provider))
                    {
                        return JsonConvert.SerializeObject(Array.Empty<PrintCounterPanelData>());
                    }

                    deviceGroupId = Guid.Empty; //in custom site... do not need pass device group id
                    q = q.MergeRegionFilter(new[] { setting.DeviceGroupId }); //use site id as region
                }

                // Item1 is the start of the period and Item2 its end. Both go to the selector and
                // to the summary call, so the ranking and the totals cover the same range.
                var beginDate = NodeProvider.GetPeriod(now, setting.Frequency);

                // Offset 0, count 10: only the first ten devices ordered by the "sum" selector
                // come back. The sort key names the selector registered in Selectors.
                var query = new Query(q?.Filters, new Sort(KeySort, false), 0, 10)
                {
                    Selectors = new Dictionary<string, System.Linq.Expressions.LambdaExpression>
                    {
                        {KeySort, CreateQueryKeyCalculator(beginDate.Item1, beginDate.Item2)}
                    }
                };

                var allData = provider.GetCounterSummaryByDeviceAndFrequency(query,
                                        "Printer", beginDate.Item1,
                                        beginDate.Item2, deviceGroupId).ToList();
                // Devices whose C00 total is zero are dropped, so fewer than ten entries can
                // remain.
                allData = allData.Where(c => c.C00 > 0).ToList();
                // This projection is lazy, and each helper call below enumerates it. The name
                // joins the device id and the device name with no separator.
                IEnumerable<PrintCountTotalDuplexColorData> pieData =
                    allData.Select(c => new PrintCountTotalDuplexColorData
                    {
                        Name = c.Device.DeviceId.ToString() + c.Device.DeviceName,
                        C00 = c.C00,
                        C03 = c.C03,
                        C09 = c.C09
                    });
                // Any other counter type falls through to the empty list returned after the using
                // block.
                switch (setting.PrintCounterType)
                {
                    case PrintCounterType.ColorVsWhiteBlack:
                        var dataColor = PrintDashboardHelper.MakeColorData(pieData, Language);
                        return JsonConvert.SerializeObject(dataColor);
                    case PrintCounterType.OneSideVsTwoSides:
                        var dataSide = PrintDashboardHelper.MakeSideData(pieData, Language);
                        return JsonConvert.SerializeObject(dataSide);
                }
            }

            return JsonConvert.SerializeObject(new List<PrintCounterPanelData>());
        }

        /// <summary>
        /// Returns entity =&gt;
        /// (long?)Queryable.Sum(Queryable.Where(Queryable.AsQueryable(entity.DailyCounters), status
        /// =&gt; endPeriod &gt; status.Date &amp;&amp; status.Date &gt;= beginPeriod), c =&gt;
        /// c.C00 ?? 0L) as an expression tree, so the query provider can use it as a sort key. The
        /// date test is half-open: a counter dated exactly beginPeriod counts, and one dated
        /// exactly endPeriod does not. Each Queryable method is found by reflection through Single
        /// on its name, arity and parameter types, which throws if none or several match. The
        /// lambdas are quoted because Queryable methods take expression arguments.
        /// </summary>
        private static System.Linq.Expressions.Expression<Func<DeviceBaseEntity, long?>> CreateQueryKeyCalculator(DateTime beginPeriod, 
            DateTime endPeriod)
        {
            //entity
            var entity = System.Linq.Expressions.Expression.Parameter(typeof(DeviceBaseEntity), "entity");

            //entity.DailyCounters
            var measureMemberAccess = System.Linq.Expressions.Expression.Property(entity, typeof(DeviceBaseEntity).GetProperty("DailyCounters"));

            //status => endPeriod > status.Date && status.Date >= beginPeriod
            var filterLambda = System.Linq.Expressions.Expression.Quote((System.Linq.Expressions.Expression<Func<DeviceDailyCounterEntity, bool>>)(status => endPeriod > status.Date && status.Date >= beginPeriod));

            //Queryable<DeviceDailyCounterEntity>.AsQueryable(entity.DailyCounters)
            var asQueryable = System.Linq.Expressions.Expression.Call(
                null,

                //MethodInfo
                typeof(Queryable).GetMethods().Single(
                    m => m.Name == "AsQueryable" &&
                        m.IsGenericMethodDefinition &&
                        m.IsStatic &&
                        m.GetGenericArguments().Length == 1
                        &&
                        m.GetParameters().Length == 1
                        &&
                        m.ReturnType == typeof(IQueryable<int>).GetGenericTypeDefinition().MakeGenericType(m.GetGenericArguments()[0])
                        &&
                        m.GetParameters()
                        .Select(p => p.ParameterType)
                        .SequenceEqual(new[] { typeof(System.Collections.Generic.IEnumerable<int>).GetGenericTypeDefinition().MakeGenericType(m.GetGenericArguments()[0]) })
            ).MakeGenericMethod(typeof(DeviceDailyCounterEntity)),
                measureMemberAccess);

            //Queryable<DeviceDailyCounterEntity>.Where(entity.DailyCounters, status => endPeriod > status.Date && status.Date >= beginPeriod)
            var filterByDate = System.Linq.Expressions.Expression.Call(
                null,

                //MethodInfo
                typeof(Queryable).GetMethods().Single(
                    m => m.Name == "Where" &&
                        m.IsGenericMethodDefinition &&
                        m.IsStatic &&
                        m.GetGenericArguments().Length == 1
                        &&
                        m.GetParameters().Length == 2
                        &&
                        m.ReturnType == typeof(IQueryable<int>).GetGenericTypeDefinition().MakeGenericType(m.GetGenericArguments()[0])
                        &&
                        m.GetParameters()
                        .Select(p => p.ParameterType)
                        .SequenceEqual(new[] { typeof(IQueryable<int>).GetGenericTypeDefinition().MakeGenericType(m.GetGenericArguments()[0]), typeof(System.Linq.Expressions.Expression<>).GetGenericTypeDefinition().MakeGenericType(typeof(Func<,>).GetGenericTypeDefinition().MakeGenericType(m.GetGenericArguments()[0], typeof(bool))) })
            ).MakeGenericMethod(typeof(DeviceDailyCounterEntity)), asQueryable, filterLambda);

            //Queryable<DeviceDailyCounterEntity>.Sum(entity.DailyCounters, c => c.C00 ?? 0)
            var sumFunc = System.Linq.Expressions.Expression.Quote((System.Linq.Expressions.Expression<Func<DeviceDailyCounterEntity, long>>)(c => c.C00 ?? 0L));
            // Picks the Sum overload whose selector returns long rather than long?; a null C00
            // counts as 0 through that selector.
            var sumDailyQty = System.Linq.Expressions.Expression.Call(
                null,

                //MethodInfo
                typeof(Queryable).GetMethods().Single(
                    m => m.Name == "Sum" &&
                        m.IsGenericMethodDefinition &&
                        m.IsStatic &&
                        m.GetGenericArguments().Length == 1
                        &&
                        m.GetParameters().Length == 2
                        &&
                        m.ReturnType == typeof(long)
                        &&
                        m.GetParameters()
                        .Select(p => p.ParameterType)
                        .SequenceEqual(new[] { typeof(IQueryable<int>).GetGenericTypeDefinition().MakeGenericType(m.GetGenericArguments()[0]), typeof(System.Linq.Expressions.Expression<>).GetGenericTypeDefinition().MakeGenericType(typeof(Func<,>).GetGenericTypeDefinition().MakeGenericType(m.GetGenericArguments()[0], typeof(long))) })
            ).MakeGenericMethod(typeof(DeviceDailyCounterEntity)), filterByDate, sumFunc);

            // The long sum is converted to long? so the body matches the declared
            // Func<DeviceBaseEntity, long?>.
            return System.Linq.Expressions.Expression.Lambda<Func<DeviceBaseEntity, long?>>(System.Linq.Expressions.Expression.Convert(sumDailyQty, typeof(long?)), entity);
        }
    }
}
