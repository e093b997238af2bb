/*
 * Defines a device table whose rows are devices and whose trailing columns are counter totals, one
 * per time period from a frequency and start date. BuildSettings lays out the fixed device columns
 * and a sortable column per period, and BuildDataSource registers the query that fills rows for a
 * group or region the user can see. Both derive their periods from
 * TimeFrequency.CreateBy(frequency, startTime).MakeTimePeriods(), so the same frequency and start
 * time must be passed to both for each row's Counters to line up with the counter columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device.Base
{
    public class CounterbyDeviceAngFrequencyTableSettingsBase : TableSettings<CounterByDeviceAndFrequency, DeviceBaseEntity>
    {
        public CounterbyDeviceAngFrequencyTableSettingsBase(string Language)
            : base(Language, "base")
        {
        }

        protected void BuildDataSource(DateTime startTime, string deviceType, Frequency frequency, string counternumber, Guid groupId, UserRegionDto userRegion = null)
        {
            this.DataFrom<NodeProvider>((query, provider) =>
            {
                // The group id may name a region or another kind of group; an id whose type is not
                // valid yields an empty table rather than an error.
                var type = provider.GetTypeOf(groupId);

                if (!DeviceHelper.IsValidId(type))
                {
                    return Enumerable.Empty<CounterByDeviceAndFrequency>();
                }

                // An explicit region overrides the current user's regions; the filter it sets is
                // checked next, and an empty filter means nothing is visible.
                UserRegionDto newUserRegion = userRegion ?? provider.GetUserRegionInfo(this.Username);
                query = query.SetRegionFilter(newUserRegion);

                if (query.GetRegionFilterInQuery().IsFilterEmpty())
                {
                    return Enumerable.Empty<CounterByDeviceAndFrequency>();
                }

                if (type == NodeProvider.TypeOfId.Region)
                {
                    if (!RegionUtils.RegionInUserRegions(groupId, newUserRegion, provider))
                    {
                        return Enumerable.Empty<CounterByDeviceAndFrequency>();
                    }

                    // A region group is applied as an extra region filter and groupId is cleared,
                    // so the provider does not also filter by it as a group.
                    query = query.MergeRegionFilter(new[] { groupId });
                    groupId = Guid.Empty;
                }

                // The query is passed by ref, so the provider may replace it with its own filtered
                // version.
                var deviceCounters = provider.GetDeviceCounterByDevice(
                  ref query, deviceType, frequency, counternumber, startTime, groupId)
              .ToList();

                var counterColumnTitles = TimeFrequency.CreateBy(frequency, startTime).MakeTimePeriods();

                return deviceCounters.Select(x => new CounterByDeviceAndFrequency(x, counterColumnTitles));
            }, "");
        }

        protected static DateTime GetTableStartDate(NodeProvider provider)
        {
            var lastStartDate = provider.GetLastDailyCounterDate();

            // Returns the later of the last daily counter date and the current time.
            if (lastStartDate >= DateTime.Now)
            {
                return lastStartDate;
            }
            return DateTime.Now;
        }

        public void BuildSettings(
            DateTime startTime,
            string Language,
            Frequency frequency,
            string counterName,
            IDictionary<string, bool> options = null)
        {
            bool includeSerial;
            bool includeIp, includeHost, includeMac;

            var columns = new List<ColumnSettings>
            {
                Column(model => model.DeviceName, X("device.deviceName"), true, true, null, "deviceName", Query(Device => Device.DeviceName)),
            };

            // Serial and IP columns are shown unless the option is present and false; host and MAC
            // below are hidden unless the option is present and true.
            if (options == null || !options.TryGetValue("includeSerial", out includeSerial) || includeSerial == true)
            {
                columns.Add(Column(model => model.SerialNumber, X("device.serialNumber"), Show: false, sortable: true, Query: Query(Device => Device.SerialNumber)));
            }

            columns.AddRange(new[]
            {
                Column(model => model.ProductName, X("device.productName"),     Show: false,   sortable: true, Query: Query(Device => Device.ProductName)),
                Column(model => model.Manufacturer, X("device.manufacturer"),   Show: false,   sortable: true, Query: Query(Device => Device.Manufacturer)),
            });

            if (options == null || !options.TryGetValue("includeIp", out includeIp) || includeIp == true)
            {
                columns.Add(Column(model => model.IPv4Address, X("device.ipv4Address"),     Show: false,   sortable: true, Query: Query(Device => Device.IPv4Address)));
                columns.Add(Column(model => model.IPv6Address, X("device.ipv6Address"),     Show: false,   sortable: true, Query: Query(Device => Device.IPv6Address)));
            }

            if (options != null && options.TryGetValue("includeHost", out includeHost) && includeHost == true)
            {
                columns.Add(Column(model => model.Hostname, X("device.hostname"), Show: false, sortable: true));
            }

            if (options != null && options.TryGetValue("includeMac", out includeMac) && includeMac == true)
            {
                columns.Add(Column(model => model.MacAddress, X("device.macAddress"), Show: false, sortable: true));
            }

            var timeFrequency = TimeFrequency.CreateBy(frequency, startTime);
            var counterColumnTitles = timeFrequency.MakeTimePeriods();

            // Titles are localized per period, but the raw period starts are kept for the date
            // range of each column.
            var counterColumnTitlesAsString = counterColumnTitles.Select(x => timeFrequency.ToL10n(x)); 
            
            var countSelectorExpression = CounterUiUtil.CreateLambdaMemberAccessor<DeviceDailyCounterEntity, long?>(counterName);
            var counterColumns = new List<ColumnSettings>();
            foreach (var counterColumnTitle in counterColumnTitlesAsString)
            {
                // One column is added per iteration, so the count doubles as the loop index; the
                // local is captured by the lambda below, so each column reads its own Counters
                // element.
                var columnsIndex = counterColumns.Count;
                var beginPeriod = counterColumnTitles.ElementAt(columnsIndex);
                // The first column ends at midnight after startTime's day, so a start time of
                // 14:30 covers up to the next midnight. Each later column ends one millisecond
                // before the previous column's period start, so the periods are taken to run
                // backward from startTime.
                var endPeriod = columnsIndex == 0 ? startTime.Date.AddDays(1) : counterColumnTitles.ElementAt(columnsIndex - 1).AddMilliseconds(-1);

                Expression<Func<DeviceBaseEntity, long?>> queryKeyCalculator = CreateQueryKeyCalculator(countSelectorExpression, beginPeriod, endPeriod);

                // The cell shows the precomputed counter, while sorting uses the query expression
                // that sums the same period in the database.
                counterColumns.Add(Column<long?>(model => model.Counters.ElementAt(columnsIndex), counterColumnTitle,
                    Show: false, sortable: true, Query: Query(queryKeyCalculator)));
            }
            Table(columns.Concat(counterColumns).ToArray());
        }

        private static Expression<Func<DeviceBaseEntity, long?>> CreateQueryKeyCalculator(Expression<Func<DeviceDailyCounterEntity, long?>> countSelectorExp, DateTime beginPeriod, DateTime endPeriod)
        {
            // Builds a sort key that sums the chosen counter over the entity's daily counters
            // within the half-open range [beginPeriod, endPeriod). AsQueryable lets the selector
            // stay an expression tree, since Queryable.Sum takes an expression.
            return entity =>
                   entity.DailyCounters
                         .AsQueryable()
                         .Where(counter => beginPeriod <= counter.Date && counter.Date < endPeriod)
                         .Sum(countSelectorExp);
        }
    }
}
