/*
 * Builds a per-device status summary table in two parts. BuildSettings defines the columns: device
 * identity columns, some of them switched by an options dictionary, then one percentage column per
 * time period. BuildDataSource registers a data source that checks the group id and the user's
 * region, then fetches either status-level or power summaries from NodeProvider. Each period's
 * value is a fraction of minutes. Both parts take their periods from
 * TimeFrequency.MakeTimePeriods, so when given the same frequency, the index into
 * PercentByFrequency lines up with the percentage column index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device.Base
{
    public class StatusSummaryTableSettingsBase : TableSettings<
        StatusSummary, DeviceBaseEntity>
    {
        public StatusSummaryTableSettingsBase(string Language)
            : base(Language, "base")
        {
        }

        /// <summary>
        /// Build data source of status summary table
        /// </summary>
        /// <param name="frequency">Refresh frequency</param>
        /// <param name="statusType">Status type</param>
        protected void BuildDataSource
            (TimeFrequency frequency, string deviceType, SummaryType statusType,
                Guid? groupId, UserRegionDto userRegion = null)
        {
            // build data with unresolved Guid
            DataFrom<NodeProvider>((query, provider) =>
            {
                // A null groupId becomes Guid.Empty and still goes through GetTypeOf; any id whose
                // type DeviceHelper.IsValidId rejects yields an empty table rather than an error.
                var id = groupId.HasValue ? groupId.Value : Guid.Empty;
                var idType = provider.GetTypeOf(id);
                if (!DeviceHelper.IsValidId(idType))
                {
                    return new StatusSummary[] { };
                }
                // A caller-supplied userRegion skips the provider lookup by Username.
                var region = userRegion ?? provider.GetUserRegionInfo(Username);               
                query = query.SetRegionFilter(region);
                // An empty region filter returns no rows instead of running the query without a
                // region restriction.
                if (query.GetRegionFilterInQuery().IsFilterEmpty())
                {
                    return new StatusSummary[] { };
                }
                // A region id is narrowed into the region filter and then cleared, so the
                // summary query below receives no group id for it.
                if (idType == NodeProvider.TypeOfId.Region)
                {
                    // A region id outside the user's own regions yields no rows, so a user cannot
                    // widen the filter by passing a foreign region.
                    if (!id.RegionInUserRegions(region, provider))
                    {
                        return new StatusSummary[] { };
                    }
                    query = query.MergeRegionFilter(new [] { id });
                    id = Guid.Empty;
                }

                // GetSummaryType throws ArgumentOutOfRangeException for any SummaryType other than
                // the five it lists, so an unknown value fails here before any query runs.
                var type = GetSummaryType(statusType);
                if (type == typeof(StatusSummaryType))
                {
                    // The query is passed by ref so the provider can hand back a modified query
                    // object to the caller's variable.
                    return GetSummary(frequency, deviceType, ToStatusSummaryType(statusType), ref query, provider, id);
                }
                else if (type == typeof(PowerSummaryType))
                {
                    return GetSummary(frequency, deviceType, ToPowerSummaryType(statusType), ref query, provider, id);
                }
                
                return new StatusSummary[] {};
            });
        }

        /// <summary>
        /// Splits the five summary kinds into two families: the three ServiceCall kinds are
        /// status-level summaries, and the two NoResponse kinds are power summaries.
        /// </summary>
        internal static Type GetSummaryType(SummaryType t)
        {
            switch (t)
            {
                case SummaryType.ServiceCall:
                case SummaryType.ServiceCallOrError:
                case SummaryType.ServiceCallOrErrorOrWarning:
                    return typeof(StatusSummaryType);
                case SummaryType.NoResponse:
                case SummaryType.NoResponseOrDown:
                    return typeof(PowerSummaryType);
            }

            throw new ArgumentOutOfRangeException(string.Format("unknown value: {0}", t));
        }

        internal static StatusSummaryType ToStatusSummaryType(SummaryType t)
        {
            switch (t)
            {
                case SummaryType.ServiceCall:
                    return StatusSummaryType.ServiceCall;
                case SummaryType.ServiceCallOrError:
                    return StatusSummaryType.ServiceCallOrError;
                case SummaryType.ServiceCallOrErrorOrWarning:
                    return StatusSummaryType.ServiceCallOrErrorOrWarning;
            }

            throw new ArgumentOutOfRangeException(string.Format("unknown value: {0}", t));
        }

        internal static PowerSummaryType ToPowerSummaryType(SummaryType t)
        {
            switch (t)
            {
                case SummaryType.NoResponse:
                    return PowerSummaryType.NoResponse;
                case SummaryType.NoResponseOrDown:
                    return PowerSummaryType.NoResponseOrDown;
            }

            throw new ArgumentOutOfRangeException(string.Format("unknown value: {0}", t));
        }

        private IEnumerable<StatusSummary> GetSummary(TimeFrequency frequency, string deviceType, StatusSummaryType statusType,
            ref Query query, NodeProvider provider, Guid grpId)
        {
            // run query
            var statusSummaries =
                provider.GetStatusSummariesByDeviceAndFrequency(
                    ref query, deviceType, frequency.Frequency, frequency.RequestedTime, grpId).ToList();

            // build datapoints
            var counterColumnTitles = frequency.MakeTimePeriods();

            // Each device row gets one PercentByFrequency entry per period, in MakeTimePeriods
            // order. A period with no matching PerFrequency record gives null, not zero. For
            // example, 90 qualifying minutes out of a 1440-minute period gives 90 / 1440.0 =
            // 0.0625.
            return statusSummaries.Select(x => new StatusSummary
            {
                DeviceId = x.Device.DeviceId,
                DeviceName = x.Device.DeviceName,
                SerialNumber = x.Device.SerialNumber,
                ProductName = x.Device.ProductName,
                Manufacturer = x.Device.Manufacturer,

                IPv4Address = x.Device.IPv4Address,
                IPv6Address = x.Device.IPv6Address,
                Hostname = x.Device.Hostname,
                MacAddress = x.Device.PhysicalAddress?.ToString(),

                PercentByFrequency = counterColumnTitles.Select(title =>
                {
                    // Periods are matched by equality of the period value and freq.Date, and the
                    // first match wins; x and PerFrequency being null also give null.
                    var summary = x?.PerFrequency?.FirstOrDefault(freq => title == freq.Date);
                    return summary != null
                        ? GetMinutes(summary, statusType) / (double) summary.TotalMinutesInPeriod
                        : (double?) null;
                })
            });
        }

        private IEnumerable<StatusSummary> GetSummary(TimeFrequency frequency, string deviceType, PowerSummaryType statusType,
            ref Query query, NodeProvider provider, Guid grpId)
        {
            // run query
            var statusSummaries =
                provider.GetPowerSummariesByDeviceAndFrequency(
                    ref query, deviceType, frequency.Frequency, frequency.RequestedTime, grpId).ToList();

            // build datapoints
            var counterColumnTitles = frequency.MakeTimePeriods();

            // Same row shape as the status overload, but minutes come from the power summary so
            // the percentage reflects no-response or power-down time.
            return statusSummaries.Select(x => new StatusSummary
            {
                DeviceId = x.Device.DeviceId,
                DeviceName = x.Device.DeviceName,
                SerialNumber = x.Device.SerialNumber,
                ProductName = x.Device.ProductName,
                Manufacturer = x.Device.Manufacturer,

                IPv4Address = x.Device.IPv4Address,
                IPv6Address = x.Device.IPv6Address,
                Hostname = x.Device.Hostname,
                MacAddress = x.Device.PhysicalAddress?.ToString(),

                PercentByFrequency = counterColumnTitles.Select(title =>
                {
                    var summary = x?.PerFrequency?.FirstOrDefault(freq => title == freq.Date);
                    return summary != null
                        ? GetMinutes(summary, statusType)/ (double)summary.TotalMinutesInPeriod
                        : (double?)null;
                })
            });
        }

        /// <summary>
        /// Missing minute counts are treated as 0. The default branch covers
        /// ServiceCallOrErrorOrWarning and any other value. For critical 10, error null and warning
        /// 5, ServiceCall gives 10, ServiceCallOrError gives 10 and the default gives 15.
        /// </summary>
        internal static int GetMinutes(StatusSummaryPerFrequency summary, StatusSummaryType sumType)
        {
            switch (sumType)
            {
                case StatusSummaryType.ServiceCall:
                    return summary.CriticalMinutes.GetValueOrDefault();
                case StatusSummaryType.ServiceCallOrError:
                    return summary.CriticalMinutes.GetValueOrDefault() + summary.ErrorMinutes.GetValueOrDefault();
                default:
                        return summary.CriticalMinutes.GetValueOrDefault() + summary.ErrorMinutes.GetValueOrDefault() +
                               summary.WarningMinutes.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Only NoResponse counts no-response minutes alone; every other value also adds
        /// PowerDownMinutes, with nulls as 0.
        /// </summary>
        internal static int GetMinutes(PowerSummaryPerFrequency summary, PowerSummaryType sumType)
        {
            return sumType == PowerSummaryType.NoResponse ? summary.NoResponseMinutes.GetValueOrDefault()
                : (summary.NoResponseMinutes.GetValueOrDefault() + summary.PowerDownMinutes.GetValueOrDefault());
        }

        /// <summary>
        /// Returns the later of the provider's last daily summary date and today's date, so the
        /// result is never before today. If the last summary was yesterday, today is returned.
        /// </summary>
        internal static DateTime GetTableStartDate(NodeProvider provider)
        {
            DateTime firstDay = provider.GetLastDailyStatusSummaryDate();
            if (firstDay < DateTime.Now.Date)
            {
                firstDay = DateTime.Now.Date;
            }

            return firstDay;
        }

        #region build table settings

        /// <summary>
        /// Column order is the device name, then serial, product, manufacturer, IP, host and MAC
        /// where enabled, then one percentage column per period.
        /// </summary>
        public void BuildSettings(string Language,
            TimeFrequency timeFrequency,
            SummaryType status, IDictionary<string, bool> options = null)
        {
            bool include;
            var columns = new List<ColumnSettings>
            {
                Column(Device => Device.DeviceName, X("device.deviceName"), true, true, null, "deviceName",
                    Query(Device => Device.DeviceName))
            };

            // Serial and IP columns are shown unless options explicitly sets their key to false. A
            // missing dictionary or a missing key keeps them.
            if (options == null || !options.TryGetValue("includeSerial", out include) || include)
            {
                columns.Add(Column(Device => Device.SerialNumber, X("device.serialNumber"), false, true, null, null,
                    Query(Device => Device.SerialNumber)));
            }
            columns.AddRange(new[]
            {
                Column(Device => Device.ProductName, X("device.productName"), false, true, null, null,
                    Query(Device => Device.ProductName)),
                Column(Device => Device.Manufacturer, X("device.manufacturer"), false, true, null, null,
                    Query(Device => Device.Manufacturer))
            });
            if (options == null || !options.TryGetValue("includeIp", out include) || include)
            {
                columns.Add(Column(Device => Device.IPv4Address, X("device.ipv4Address"), false, true, null, null,
                    Query(Device => Device.IPv4Address)));
                columns.Add(Column(Device => Device.IPv6Address, X("device.ipv6Address"), false, true, null, null,
                    Query(Device => Device.IPv6Address)));
            }
            // Host and MAC columns appear only when their key is present and true. They are added
            // without a Query expression, unlike the other columns.
            if (options != null && options.TryGetValue("includeHost", out include) && include)
            {
                columns.Add(Column(Device => Device.Hostname, X("device.hostname"), false));
            }
            if (options != null && options.TryGetValue("includeMac", out include) && include)
            {
                columns.Add(Column(Device => Device.MacAddress, X("device.macAddress"), false));
            }

            var headerTime = timeFrequency.MakeTimePeriods();
            var headerTimeLocalized = headerTime.Select(x => timeFrequency.ToL10n(x));
            // Indexing the dictionary throws KeyNotFoundException for a status not among its five
            // keys.
            var queryKeyCalculator = SumExpressions[status];
            var columnsUsageTimePercent = new List<ColumnSettings>();
            foreach (var title in headerTimeLocalized)
            {
                // The running count gives 0, 1, 2, and so on, which is both the position in
                // headerTime and the element read from PercentByFrequency. It is declared inside
                // the loop, so each column's lambda captures its own index.
                var columnsIndex = columnsUsageTimePercent.Count;
                var beginPeriod = headerTime.ElementAt(columnsIndex);
                // The first column's range ends at the day after RequestedTime, and each later
                // column ends where the previous period began. With periods for days D, D-1 and
                // D-2, the ranges are [D, D+1), [D-1, D) and [D-2, D-1).
                var endPeriod = columnsIndex == 0 ? timeFrequency.RequestedTime.Date.AddDays(1) : headerTime.ElementAt(columnsIndex - 1);
                var queryKey = CreateQueryKeyCalculator(queryKeyCalculator, beginPeriod, endPeriod);
                columnsUsageTimePercent.Add(Column(
                    Summary => Summary.PercentByFrequency.ElementAt(columnsIndex),
                    title, false, true, null, "formatAsPercent", Query(queryKey)));
            }

            // Identity columns come first, so the percentage columns follow in period order.
            Table(columns.Concat(columnsUsageTimePercent).ToArray());
        }

        internal static Expression<Func<DeviceBaseEntity, long?>> CreateQueryKeyCalculator(
            Expression<Func<DeviceDailyStatusSummaryEntity, long?>> calculatorExp,
            DateTime beginPeriod, DateTime endPeriod)
        {
            // Builds an expression that sums the chosen minute expression over a device's daily
            // statuses whose Date lies in [beginPeriod, endPeriod). The start is inclusive and the
            // end exclusive, so adjacent periods do not double-count a day. The two dates are
            // captured into the expression tree.
            return entity => entity.DailyStatuses
                .AsQueryable()
                .Where(status => beginPeriod <= status.Date && status.Date < endPeriod)
                .Sum(calculatorExp);
        }

        /// <summary>
        /// Per-kind expressions that compute qualifying minutes for one daily summary. The combined
        /// kinds coalesce each part to 0 so one missing count does not null the whole sum, while
        /// the single-field kinds return the raw nullable value.
        /// </summary>
        internal static readonly IDictionary<SummaryType, Expression<Func<DeviceDailyStatusSummaryEntity, long?>>>
            SumExpressions =
                new Dictionary<SummaryType, Expression<Func<DeviceDailyStatusSummaryEntity, long?>>>
                {
                    {
                        SummaryType.ServiceCall,
                        summary => (summary.LevelCriticalMinutes)
                    },
                    {
                        SummaryType.ServiceCallOrError,
                        summary => (summary.LevelCriticalMinutes ?? 0) +
                                   (summary.LevelErrorMinutes ?? 0)
                    },
                    {
                        SummaryType.ServiceCallOrErrorOrWarning,
                        summary => (summary.LevelCriticalMinutes ?? 0) +
                                   (summary.LevelErrorMinutes ?? 0) +
                                   (summary.LevelWarningMinutes ?? 0)
                    },
                    {
                        SummaryType.NoResponse,
                        summary => (summary.StatusNoresponseMinutes)
                    },
                    {
                        SummaryType.NoResponseOrDown,
                        summary => (summary.StatusNoresponseMinutes??0) +
                                   (summary.StatusDownMinutes ?? 0)
                    }
                };

        #endregion //build table settings
    }
}
