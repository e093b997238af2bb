using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.ManagerCore.Resource;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device.Base
{
    public class CounterByCounterNameTableSettingsBase : TableSettings<CounterByCounterName, DeviceBase>
    {
        /// <summary>
        /// Initial Counter by counter name table
        /// </summary>
        /// <param name="Language">response Language</param>
        public CounterByCounterNameTableSettingsBase(string Language) : base(Language, "base")
        {
        }

        /// <summary>
        /// Build data source for counter by date table
        /// </summary>
        /// <param name="Language">response Language</param>
        /// <param name="deviceType">device type</param>
        /// <param name="frequency">Frequency day/ hour</param>
        /// <param name="userRegion">the data is in this region</param>
        protected void BuildDataSourceForDevices(string Language, string deviceType, Node.Frequency frequency,
            DateTime start, Guid groupId, UserRegionDto userRegion = null)
        {
            DataFrom<NodeProvider>((query, provider) =>
            {
                // validate ID
                // when calling other node, this information about group may become stale
                // for example, another admin may just remove the group right before we called GetResourceType
                // thus we return empty result instead of an error when id doesn't exist
                var groupType = provider.GetTypeOf(groupId);
                // An id that no longer resolves yields an empty table rather than an error.
                if (!DeviceHelper.IsValidId(groupType))
                    return new CounterByCounterName[0];

                userRegion = userRegion ?? provider.GetUserRegionInfo(Username);
                var filter = RegionUtils.GetRegionFilter(userRegion);
                // A user with no usable region sees nothing, so the query is skipped.
                if (RegionUtils.IsFilterEmpty(filter))
                    return new CounterByCounterName[0];

                // if counterquery is on a device, region must contain the device
                if(groupType == NodeProvider.TypeOfId.Device)
                {
                    // A single device outside the user's regions yields an empty table.
                    if (!RegionUtils.RegionInUserRegions(groupId, userRegion, provider))
                        return new CounterByCounterName[0];

                    // The device is folded into the region filter and the group id cleared, so the
                    // query is narrowed by that device instead of by a group.
                    filter = RegionUtils.MergeRegionFilter(filter, new[] { groupId });
                    groupId = Guid.Empty;
                }
                
                var countersByTimeSeries = provider.GetDeviceCountersByTimeSeries(deviceType, frequency, 
                    start, groupId,
                    filter == null ? null : new[] { filter });
                return PivotCounters(Language, countersByTimeSeries, deviceType, frequency, start);
            }, "");
        }

        protected void BuildDataSourceForDevice(string Language, Guid deviceid,
            Node.Frequency frequency,
            DateTime start, string name)
        {
            DataFrom<NodeProvider>((query, provider) =>
            {
                // The device type used for counter names is looked up separately; if the device is
                // not found it is null.
                var countersByTimeSeries = provider.GetDeviceCountersByTimeSeries(frequency, deviceid, start);
                return PivotCounters(Language, countersByTimeSeries, 
                    provider.GetDevice(deviceid)?.DeviceType,
                    frequency, start);
            }, name);
        }

        protected static DateTime GetTableStartDate(NodeProvider provider)
        {
            DateTime startDate = provider.GetLastDailyCounterDate();
            // The start date is never earlier than today: a last counter date in the past is moved
            // forward to today's midnight.
            if (startDate < DateTime.Now.Date)
            {
                startDate = DateTime.Now.Date;
            }
            return startDate;
        }

        public void BuildSettings(string Language, Frequency frequency, DateTime startDate)
        {
            var timeFrequency = TimeFrequency.CreateBy(frequency, startDate);
            var counterColumnTitles = timeFrequency.MakeTimePeriods().Select(x => timeFrequency.ToL10n(x));
            var columns = new List<ColumnSettings>
            {
                Column<string>(x => x.CounterName, "", false, true, size: "size_short", isLocked: true),
            };
            // Counter columns follow the fixed leading columns, so the counter index is the column
            // position minus this offset.
            var startCounterArraySuffix = columns.Count;
            var counterColumsns = counterColumnTitles.Aggregate(columns, (list, x) =>
            {
                // Captured per column so each closure reads its own counter slot; with one leading
                // column, the third column reads Counters[1].
                var counterArraySuffix = list.Count - startCounterArraySuffix;
                // The i-th column shows the value for the i-th time period, matching the order
                // produced by PivotCounters.
                list.Add(Column<long?>(model => model.Counters.ElementAt(counterArraySuffix), x, false, true));
                return list;
            });

            Table(counterColumsns.ToArray());
        }

        /// <summary>
        /// Pivot counters by time series to counters by counterName Time series (from row to column)
        /// </summary>
        /// <param name="Language">L10N </param>
        /// <param name="countersByTimeSeries">Counter by each segment of frequency time series</param>
        /// <param name="deviceType">Device type </param>
        /// <param name="frequency">frequency day, hour</param>
        /// <param name="startDate">Counter start date yyyy/mm/dd</param>
        /// <returns>Return counter by counter name, each counter will contain value in correspond counter column title</returns>
        public static IEnumerable<CounterByCounterName> PivotCounters(string Language,
            IEnumerable<CounterByDate> countersByTimeSeries, string deviceType, Frequency frequency,
            DateTime startDate)
        {
            var timeFrequency = TimeFrequency.CreateBy(frequency, startDate);
            var counterColumnTitles = timeFrequency.MakeTimePeriods();
            // Gives the localized counter names and each one's index into a CounterByDate count
            // array.
            var counterColumns = CounterColumnL10N.GetLocalizedCounters(deviceType, Language);
            return PivotCounters(countersByTimeSeries.ToList(), counterColumns, counterColumnTitles);
        }

        public static IEnumerable<CounterByCounterName> PivotCounters(
            IEnumerable<CounterByDate> countersByTimeSeries,
            IEnumerable<CounterColumn> counterColumns, IEnumerable<DateTime> counterColumnTitles)
        {
            // No localized counters for the device type yields null, not an empty sequence.
            if (counterColumns == null) return null;
            // One row per counter name, one value per time period.
            return counterColumns.Select(counterColumn => new CounterByCounterName
            {
                CounterName = counterColumn.Value,
                Counters = counterColumnTitles.Select(dateByFrequency =>
                {
                    // Period dates must equal the series dates exactly; a period with no data
                    // shows as null.
                    var counters = countersByTimeSeries.FirstOrDefault(x => x.Date == dateByFrequency);
                    if (counters == null) return default(long?);
                    // A missing count array or an index past its end also gives null.
                    return counters.Count?.ElementAtOrDefault(counterColumn.Index);
                })
            });

        }
    }
}
