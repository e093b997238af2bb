using Selnevel.BRIDEMEX.MC.Commons.DateTimeUtils;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Selnevel.BRIDEMEX.MC.Node
{
    /// <summary>
    /// manager for device management.
    /// </summary>
    public partial class NodeProvider : ProviderDisposable
    {
        /// <summary>
        /// Returns a collection of DeviceStatusLine between the given parameters start and end.
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public IEnumerable<DeviceStatusLine> GetDeviceStatusLines(Guid deviceId, DateTime start, DateTime end)
        {
            // ToList runs the database query first, so FilterNullEndDate and Reverse then run in
            // memory on the loaded rows. Reverse flips the order the store returns, and the window
            // start and end are handed on to each converted line.
            return (from entity in db.GetDeviceStatusLines(deviceId, start, end)
                    /* In some case, network error, etc, DB see EndDate is NULL.
                     * We decided that repair DateEnd = NOW.
                    */
                    .ToList()
                    .FilterNullEndDate() // LINQ TO OBJECTS
                    .Reverse()
                    select ModelConverter.EntityToDeviceStatusLine(entity, start, end));
        }
        /// <summary>
        /// Returns the last DeviceStatusLine object  in the DB given the deviceId as parameter.
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public DeviceStatusLine GetLastDeviceStatusLine(Guid deviceId)
        {
            return ModelConverter.EntityToDeviceStatusLine(db.GetLastDeviceStatusLine(deviceId));
        }
        /// <summary>
        /// Adds a new DeviceStatusLine object to the DB
        /// </summary>
        /// <param name="i_deviceStatusLine"></param>
        /// <returns></returns>
        public DeviceStatusLine AddDeviceStatusLine(DeviceStatusLine i_deviceStatusLine)
        {
            return null == i_deviceStatusLine ? null : ModelConverter.EntityToDeviceStatusLine(db.AddDeviceStatusLine(ModelConverter.DeviceStatusLineToEntity(i_deviceStatusLine)));
        }
        /// <summary>
        /// Updates a DeviceStatusLine object to the DB. (It Commits!)
        /// </summary>
        /// <returns></returns>
        public DeviceStatusLine UpdateDeviceStatusLine(DeviceStatusLine i_deviceStatusLine)
        {
            return ModelConverter.EntityToDeviceStatusLine(db.UpdateDeviceStatusLine(ModelConverter.DeviceStatusLineToEntity(i_deviceStatusLine, db)));
        }
        /// <summary>
        /// Returns Device Alert Digests for specified device during the specified time period.
        /// </summary>
        /// <param name="deviceId">Device Object</param>
        /// <param name="start">Start of Child Device's Status Life</param>
        /// <param name="end">End of Child Device's Status Life</param>
        /// <returns></returns>
        public IEnumerable<DeviceAlertDigest> GetDeviceAlertDigests(Guid deviceId, DateTime start, DateTime end)
        {
            return GetDeviceAlertDigests(GetDeviceStatusLines(deviceId, start, end));
        }
        /// <summary>
        /// Returns Device Alert Digests for specified device during the specified time period with the list of device statuses.
        /// </summary>
        /// <param name="alerts">Device status lines</param>
        /// <returns></returns>
        public static IEnumerable<DeviceAlertDigest> GetDeviceAlertDigests(IEnumerable<DeviceStatusLine> alerts)
        {
            // Lines are grouped by the Severity and Training pair, giving one digest per distinct
            // pair. Every line must have End set, because End.Value throws on a null End. Each
            // line's length is cut to whole seconds before summing. For example, lines of 90.7 s
            // and 30.6 s give 90 + 30 = 120, not 121.
            return alerts.GroupBy(a => new { a.Severity, a.Training }).Select(g => new DeviceAlertDigest
            {
                Severity = g.Key.Severity,
                Training = g.Key.Training,
                Seconds = g.Sum(a => (long)((a.End.Value) - a.Start).TotalSeconds)
            });
        }
        /// <summary>
        /// Returns Device Status Digests for specified device during the specified time period.
        /// </summary>
        /// <param name="deviceId">Device Object</param>
        /// <param name="start">Start of Child Device's Status Life</param>
        /// <param name="end">End of Child Device's Status Life</param>
        /// <returns></returns>
        public IEnumerable<DeviceStatusDigest> GetDeviceStatusDigests(Guid deviceId, DateTime start, DateTime end)
        {
            return GetDeviceStatusDigests(GetDeviceStatusLines(deviceId, start, end));
        }
        /// <summary>
        /// Returns Device Status Digests for specified device during the specified time period with the list of device statuses
        /// </summary>
        /// <param name="statuses">Device status lines</param>
        /// <returns></returns>
        public static IEnumerable<DeviceStatusDigest> GetDeviceStatusDigests(IEnumerable<DeviceStatusLine> statuses)
        {
            // One digest per distinct Status. The same rules as the alert digests apply: End must
            // be set on every line, and each line is cut to whole seconds before it is added.
            return from g in statuses.GroupBy(a => a.Status)
                   select new DeviceStatusDigest
                   {
                       DeviceStatus = g.Key,
                       Seconds = g.Sum(a => (long)((a.End.Value) - a.Start).TotalSeconds)
                   };
        }
        /// <summary>
        /// Delete device status line before specific time 
        /// </summary>
        /// <param name="deviceId">Device Id</param>
        /// <param name="beforeUtc">Specific time, UTC time</param>
        public void DeleteStatusLineBeforeSpecificTime(Guid deviceId, DateTime beforeUtc)
        {
            // The cut-off comes in as UTC and is turned into the device's own local time before
            // the delete. The stored status times are compared in that local time.
            TimeZoneInfo timeZoneInfo = GetDevice(deviceId).Timezone;
            DateTime wantedTime = TZ.UtcToLocalTime(beforeUtc, timeZoneInfo);
            this.db.DeleteStatusLineBeforeSpecificTime(deviceId, wantedTime);
        }
        /// <summary>
        /// Delete device status line before specific time (for GCE)
        /// </summary>
        /// <param name="beforeUtc">Specific time(local time)</param>
        public void DeleteStatusLineBeforeSpecificTime(DateTime beforeUtc)
        {
            // The time is passed through unchanged, with no time zone conversion and for all
            // devices at once. The caller must supply it in the same form the store compares
            // against.
            this.db.DeleteStatusLineBeforeSpecificTime(beforeUtc);
        }
        /// <summary>
        /// Returns device counters by the list of all sub dates of 'frequencyDateTime' divided by frequencyType for all the all devices in device group that has ID groupId.
        /// If groupId is not specified, parent device group is set by default.
        /// </summary>
        /// <param name="deviceType">devuice type</param>
        /// <param name="frequency">frequency</param>
        /// <param name="startDate">start date to show</param>
        /// <param name="groupId">Device group Id. If it is not set, parent device group is set. Optional</param>
        /// <param name="deviceFilters">filters for devices.</param>
        /// <returns></returns>
        public IEnumerable<CounterByDate> GetDeviceCountersByTimeSeries(string deviceType, Frequency frequency, DateTime startDate, Guid? groupId = null, ICollection<Filter> deviceFilters = null)
        {
            // The filters are copied into a new list, so the caller's collection is never changed
            // by the two filters added below. A null collection simply starts the list empty.
            var filters = deviceFilters == null ? new List<Filter>() : new List<Filter>(deviceFilters);
            filters.Add(new Filter() { Name = "DeviceType", Operation = Filter.Op.Equal, Values = new string[] { deviceType } });
            // Only devices whose State equals the string "0" are counted.
            filters.Add(new Filter() { Name = "State", Operation = Filter.Op.Equal, Values = new string[] { "0" } });
            var query = new Query(filters);

            IEnumerable<Guid> deviceIds;
            // A null group and Guid.Empty both mean every device, not one group.
            if (groupId == null || groupId == Guid.Empty)
            {
                deviceIds = db.GetDevices().ExecuteQuery(query).Select(d => d.DeviceId).AsEnumerable();
            }
            else
            {
                deviceIds = db.GetDevicesInDeviceGroup(groupId.Value).ExecuteQuery(query).Select(d => d.DeviceId).AsEnumerable();
            }
            // With no matching devices the result is empty, and no date list is built and no
            // counter query is run.
            if (!deviceIds.Any())
                return Array.Empty<CounterByDate>();

            // The periods come from the start date's day only; its time of day is ignored.
            var dates = MakeDateListByFrequencey(frequency, startDate).ToArray();
            return db.GetDeviceCountersByFrequency(dates, deviceIds);
        }
        /// <summary>
        /// Returns device counters by the list of all sub dates of 'frequencyDateTime' divided by frequencyType for the specified device.
        /// </summary>
        /// <param name="frequency">frequency</param>
        /// <param name="deviceId">Device Id</param>
        /// <param name="startDate">start date to show</param>
        /// <returns></returns>
        public IEnumerable<CounterByDate> GetDeviceCountersByTimeSeries(Frequency frequency, Guid deviceId, DateTime startDate)
        {
            var dates = MakeDateListByFrequencey(frequency, startDate).ToArray();
            return db.GetDeviceCountersByFrequency(dates, new[] { deviceId });
        }
        #region Use QNA (1/2/3) Tab

        /// <summary>
        /// Returns all device daily counters of the specific device group.
        /// If groupId is not specidifed, Parent device group id is default.
        /// </summary>
        /// <param name="groupId">Device group Id. If it is not set, parent device group is set by default. Optional</param>
        /// <param name="deviceFilters">filter for devis</param>
        /// <returns></returns>
        public IEnumerable<DeviceDailyCounterEntity> GetDeviceDailyCounters(string deviceType, Guid groupId, ICollection<Filter> deviceFilters = null)
        {
            // Devices are loaded before their daily counters are joined in memory. The empty seed
            // makes zero matching devices yield an empty sequence; without a seed, Aggregate on an
            // empty list throws.
            return GetDeviceEntities(deviceType, groupId).Where(Filter.CreateAndExpression<DeviceBaseEntity>(deviceFilters)).ToList().Aggregate((IEnumerable<DeviceDailyCounterEntity>)Array.Empty<DeviceDailyCounterEntity>(), (lst, dev) => lst.Concat(dev.DailyCounters));
        }
        /// <summary>
        /// Returns NColors or MonoWPS count for each device separately.
        /// </summary>
        /// <param name="i_query"></param>
        /// <param name="deviceType"></param>
        /// <param name="frequency"></param>
        /// <param name="counterName"></param>
        /// <param name="startTime"></param>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public IEnumerable<CounterByDevice> GetDeviceCounterByDevice(ref Query i_query, string deviceType, Frequency frequency, string counterName, DateTime startTime, Guid? groupId = null)
        {
            // Only the date part of startTime is used, so every period begins at midnight.
            var dates = MakeDateListByFrequencey(frequency, startTime.Date).ToArray();
            // The counter name is turned into a column index once, and that index is reused for
            // every device.
            int index = CounterUiUtil.GetIndex(counterName);

            return
                (from d in GetDeviceEntities(deviceType, groupId ?? Guid.Empty).ExecuteQuery(i_query).ToList()
                 select new CounterByDevice
                 {
                     Device = ModelConverter.EntityToDeviceBase(d),
                     Counters = GetCountersOfDeviceByFrequency(dates, d.DeviceId, index)
                 }).AsEnumerable();
        }
        /// <summary>
        /// Create new NodeProvider instance for parallel execution
        /// </summary>
        /// <param name="dates"></param>
        /// <param name="deviceId"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        static private IEnumerable<CounterByFrequency> GetCountersOfDeviceByFrequency(DateTime[] dates, Guid deviceId, int index)
        {
            // Each call opens its own NodeProvider and so its own db, which is disposed as soon as
            // the call returns. Calls for different devices therefore do not share a context.
            using (NodeProvider manager = new NodeProvider())
            {
                return manager.db.GetCountersOfDeviceByFrequency(dates, deviceId, index);
            }
        }
        /// <summary>
        /// Returns a DeviceCounterSummaryByDevice entity for each device as a total of the number of prints between the given dates of any colour or monochrome mode 
        /// </summary>
        /// <param name="i_query">Query</param>
        /// <param name="startDate">start date to compute</param>
        /// <param name="endDate">end date to compute</param>
        /// <returns></returns>
        public IEnumerable<DeviceCounterSummaryByDevice> GetCounterSummaryByDeviceAndFrequency(Query i_query, string deviceType, DateTime startDate, DateTime endDate, Guid? groupId = null)
        {
            // Each device's totals use a half-open range, startDate <= Date < endDate, so a
            // counter dated exactly endDate is left out. A missing C00, C03 or C09 value counts as
            // 0, and a device with no counters in the range gets 0 in each total.
            return from dev in GetDeviceEntities(deviceType, groupId ?? Guid.Empty).ExecuteQuery(i_query).ToList()
                   select new DeviceCounterSummaryByDevice
                   {
                       Device = ModelConverter.EntityToDeviceBase(dev),
                       C00 =
                            (from counter in dev.DailyCounters
                             where startDate <= counter.Date && counter.Date < endDate
                             select counter.C00.HasValue ? counter.C00.Value : 0).Sum(),
                       C03 =
                            (from counter in dev.DailyCounters
                             where startDate <= counter.Date && counter.Date < endDate
                             select counter.C03.HasValue ? counter.C03.Value : 0).Sum(),
                       C09 =
                            (from counter in dev.DailyCounters
                             where startDate <= counter.Date && counter.Date < endDate
                             select counter.C09.HasValue ? counter.C09.Value : 0).Sum()
                   };
        }
        /// <summary>
        /// Returns device counters for all devices for each sub-date of startDate divided by frequency for all the all devices in device group that has ID groupId. If groupId is not specified, parent device group is set by default.
        /// </summary>
        /// <param name="deviceType">Device type</param>
        /// <param name="freq">Frequency</param>
        /// <param name="startDate">start date to retrieval</param>
        /// <param name="groupId">device group id. if it is not specified. Parent device group is set. Optional.</param>
        /// <param name="deviceFilters">Filters</param>
        /// <returns></returns>
        public IEnumerable<DeviceCounterSummaryByFreqency> GetCounterSummariesByFrequency(string deviceType, Frequency freq, DateTime startDate, Guid? groupId, Filter[] deviceFilters)
        {
            // The filters are copied so the caller's array is left unchanged, and a null array
            // starts empty. Only devices of the given type whose State is "0" are kept.
            var filters = deviceFilters == null ? new List<Filter>() : new List<Filter>(deviceFilters);
            filters.Add(new Filter() { Name = "DeviceType", Operation = Filter.Op.Equal, Values = new string[] { deviceType } });
            filters.Add(new Filter() { Name = "State", Operation = Filter.Op.Equal, Values = new string[] { "0" } });
            var query = new Query(filters);

            IEnumerable<Guid> deviceIds;
            // A null group and Guid.Empty both select all devices. Unlike the counter time series
            // above, an empty device list is still passed on to the store.
            if (groupId == null || groupId == Guid.Empty)
            {
                deviceIds = db.GetDevices().ExecuteQuery(query).Select(d => d.DeviceId).AsEnumerable();
            }
            else
            {
                deviceIds = db.GetDevicesInDeviceGroup(groupId.Value).ExecuteQuery(query).Select(d => d.DeviceId).AsEnumerable();
            }

            var dates = MakeDateListByFrequencey(freq, startDate).ToArray();
            return db.GetDeviceCountersSummayByFrequency(dates, deviceIds);
        }
        /// <summary>
        /// Returns device counters of the specified device for each sub-date of startDate divided by frequency.
        /// </summary>
        /// <param name="deviceId">Device Id</param>
        /// <param name="freq">Frequency</param>
        /// <param name="startDate">start date to retrieval</param>
        /// <returns></returns>
        public IEnumerable<DeviceCounterSummaryByFreqency> GetCounterSummariesOfDeviceByFrequency(Guid deviceId, Frequency freq, DateTime startDate)
        {
            var dates = MakeDateListByFrequencey(freq, startDate);
            return db.GetDeviceCountersSummayByFrequency(dates.ToArray(), new[] { deviceId });
        }
        /// <summary>
        /// Returns a list of DateTime starting for now().Date to lower limit time by the given frequency. Each DateTime is a subdate of the preceding and are calculated based on the type frequency
        /// </summary>
        /// <param name="frequency">Frequency</param>
        /// <returns>List of DateTime where each DateTime is a subdate of the preceding</returns>
        private static IList<DateTime> MakeDateListByFrequencey(Frequency frequency, DateTime startDate)
        {
            // The period bounds come from TimeFrequency for the given frequency and the start
            // date's day.
            var timeFreq = TimeFrequency.CreateBy(frequency, startDate.Date);

            var lower = timeFreq.LowerDate();
            var upper = timeFreq.UpperDate();

            var list = new List<DateTime> { lower };
            // Daily steps by 1 day, Weekly by 7 days, Monthly by 1 month, and any other frequency
            // by 1 year.
            Func<DateTime, DateTime> AddDate =
                frequency == Frequency.Daily ? (Func<DateTime, DateTime>)((dt) => dt.AddDays(1)) :
                frequency == Frequency.Weekly ? (Func<DateTime, DateTime>)((dt) => dt.AddDays(7)) :
                frequency == Frequency.Monthly ? (Func<DateTime, DateTime>)((dt) => dt.AddMonths(1)) :
                (Func<DateTime, DateTime>)((dt) => dt.AddYears(1));
            // The list always holds lower, even when the first step already passes upper. Upper
            // itself is included when a step lands exactly on it. For example, Monthly from 1 Jan
            // with upper 1 Apr gives 1 Jan, 1 Feb, 1 Mar, 1 Apr.
            var date = AddDate(lower);
            while (date <= upper)
            {
                list.Add(date);
                // Each step builds on the date before it, so a Monthly run starting on 31 Jan goes
                // to 28 or 29 Feb and stays on that day of the month from then on.
                date = AddDate(date);
            }
            return list;
        }
        /// <summary>
        /// Returns device counter summaries of all communicative devices in the regions that have the ID in the collection regionIds between startDate and endDate.
        /// </summary>
        /// <param name="deviceType">Device type</param>
        /// <param name="startDate">start date to retrieval</param>
        /// <param name="endDate">end date to retrieval</param>
        /// <param name="regionIds">region ids</param>
        /// <returns></returns>
        public IEnumerable<DeviceCounterSummaryById> GetCounterSummariesByRegions(string deviceType, DateTime startDate, DateTime endDate, IEnumerable<Guid> regionIds)
        {
            // All region ids go into one EQUAL filter as several values. Only devices whose State
            // is "0" are counted.
            var filters = new Filter[] {
                                                    new Filter(){Name = "RegionId", Operation = Filter.Op.Equal, Values = regionIds.Select(r=> r.ToString()).ToArray()},
                                                    new Filter(){Name = "State", Operation = Filter.Op.Equal, Values = new string[] { "0" } }
                        };
            var query = new Query(filters);
            // The date range and the device query are both handed to the store as they are, with
            // no time zone change.
            return db.GetDeviceCountersSummaryByRegion(startDate, endDate, query);
        }
        #endregion

        #region Use Operations App

        /// <summary>
        /// Set DeviceDailyStatusSummary (subclasses of DeviceStatusSummary) Object in DB.
        /// </summary>
        /// <returns>The stored DeviceDailyStatusSummary</returns>
        public DeviceDailyStatusSummary SetDeviceDailyStatusSummary(DeviceDailyStatusSummary model)
        {
            // The model is turned into a new entity without the db, which differs from the update
            // path below.
            DeviceDailyStatusSummaryEntity entity = ModelConverter.DeviceDailyStatusSummaryToEntity(model);
            return ModelConverter.EntityToDeviceDailyStatusSummary(db.SetDeviceDailyStatusSummary(entity));
        }
        /// <summary>
        /// Updates DeviceDailyStatusSummary (subclasses of DeviceStatusSummary) Object in DB
        /// </summary>
        /// <returns></returns>
        public DeviceDailyStatusSummary UpdateDeviceDailyStatusSummary(DeviceDailyStatusSummary model)
        {
            // The db is passed to the converter so the entity can be built against the current
            // context before the update is stored.
            DeviceDailyStatusSummaryEntity entity = ModelConverter.DeviceDailyStatusSummaryToEntity(model, db);
            return ModelConverter.EntityToDeviceDailyStatusSummary(db.UpdateDeviceDailyStatusSummary(entity));
        }
        /// <summary>
        /// Returns the last DeviceStatusSummary object  in the DB given the deviceId as parameter.
        /// </summary>
        /// <returns></returns>
        public DeviceDailyStatusSummary GetLastDeviceDailyStatusSummary(Guid deviceId)
        {
            return ModelConverter.EntityToDeviceDailyStatusSummary(db.GetLastDeviceDailyStatusSummary(deviceId));
        }
        /// <summary>
        /// Get status last updated time
        /// </summary>
        /// <returns></returns>
        public DateTime GetLastDailyStatusSummaryDate()
        {
            return db.GetLastDailyStatusSummaryDate();
        }

        /// <summary>
        /// Returns DeviceStatusSummary objects given the params device and time period.
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="timeFrequency"></param>
        /// <returns></returns>
        public IEnumerable<DeviceDailyStatusSummaryEntity> GetStatusSummariesByCategoryInTimeperiod(Guid deviceId, TimeFrequency timeFrequency)
        {
            var lower = timeFrequency.LowerDate();
            var upper = timeFrequency.UpperDate();
            // The range is half-open, lower <= Date < upper, so a summary dated exactly upper is
            // not returned. The result is a query that runs only when it is enumerated.
            return db.GetDeviceDailyStatusSummaries().Where(summary => summary.DeviceId == deviceId).Where(summary => summary.Date >= lower && summary.Date < upper);
        }
        #endregion

        /// <summary>
        /// The dates are built the same way as for the counter time series, so status summaries and
        /// counters line up on the same periods.
        /// </summary>
        public IEnumerable<StatusSummaryPerFrequency> GetStatusSummariesByTimeSeries(Frequency frequency, Guid deviceId, DateTime startDate)
        {
            var dates = MakeDateListByFrequencey(frequency, startDate).ToArray();

            return this.db.GetStatusesOfDeviceByFrequency(dates, deviceId);
        }
    }
}
