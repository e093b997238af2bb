/*
 * Builds a detail table for one device. Each row is a status or power category, each column is a
 * time period, and each cell is the share of that period's minutes spent in the category. The
 * constructor uses a short-lived provider to check the device and fix the start date. It then
 * registers either the status or the power data source and builds the columns. The columns use the
 * same frequency and start date as the data source, so column keys match the date keys seeded into
 * every row.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device
{
    public class StatusSummaryDetailTableSettings : TableSettings<StatusSummariesByTimeperiod>
    {
        /// <summary>
        /// Pairs a category name, which is used as a localization-key suffix, with a getter that
        /// reads that category's nullable minute count from a summary.
        /// </summary>
        private class NameAndGetter<T>
        {
            public string Name;
            public Func<T, int?> GetMinutes;

            public NameAndGetter(string name, Func<T, int?> getter)
            {
                this.Name = name;
                this.GetMinutes = getter;
            }
        }

        /// <summary>
        /// Array order sets the row order of status tables. Each Name is appended to
        /// "report.status.summary.detail.type." to form the header key for its row.
        /// </summary>
        private static readonly NameAndGetter<StatusSummaryPerFrequency>[] StatusCategories = new NameAndGetter<StatusSummaryPerFrequency>[]
        {
            new NameAndGetter<StatusSummaryPerFrequency>("LevelCriticalMinutes", s => s.CriticalMinutes),
            new NameAndGetter<StatusSummaryPerFrequency>("LevelErrorMinutes", s => s.ErrorMinutes),
            new NameAndGetter<StatusSummaryPerFrequency>("LevelWarningMinutes", s => s.WarningMinutes),
            new NameAndGetter<StatusSummaryPerFrequency>("LevelNoneMinutes", s => s.NoneMinutes),
            new NameAndGetter<StatusSummaryPerFrequency>("LevelUnknownMinutes", s => s.UnknownMinutes)
        };

        /// <summary>
        /// Power categories work the same way, but their getters read the
        /// PowerSummaryPerFrequencyWithoutSleep wrapper rather than the provider's own records.
        /// </summary>
        private static readonly NameAndGetter<PowerSummaryPerFrequencyWithoutSleep>[] PowerCategories = new NameAndGetter<PowerSummaryPerFrequencyWithoutSleep>[]
        {
            new NameAndGetter<PowerSummaryPerFrequencyWithoutSleep>("PowerNoResponseMinutes", s => s.NoResponseMinutes),
            new NameAndGetter<PowerSummaryPerFrequencyWithoutSleep>("PowerDownMinutes", s => s.PowerDownMinutes),
            new NameAndGetter<PowerSummaryPerFrequencyWithoutSleep>("PowerUpMinutes", s => s.PowerUpMinutes),
            new NameAndGetter<PowerSummaryPerFrequencyWithoutSleep>("PowerConflictMinutes", s => s.ConflictMinutes),
            new NameAndGetter<PowerSummaryPerFrequencyWithoutSleep>("PowerUnknownMinutes", s => s.UnknownMinutes)
        };

        public StatusSummaryDetailTableSettings(string Language, Guid deviceid, Frequency frequency, SummaryType type) : base(Language, "base")
        {
            DateTime startDate;
            DeviceBase device;
            Type summaryType;
            string filename;

            using (var provider = new NodeProvider())
            {
                device = provider.GetDevice(deviceid);
                // An unknown id fails here, before any data source or columns are registered.
                if (device == null)
                {
                    throw new ArgumentException("Invalid device id");
                }
                // The start date is read while the provider is still open; the using block closes
                // the provider right after.
                startDate = GetTableStartDate(provider);
            }

            summaryType = StatusSummaryTableSettingsBase.GetSummaryType(type);
            // For example, a device named "Gate-1" gives "StatusSummariesByTimeperiod_Gate-1", and
            // a null or empty name gives just the type name.
            filename = string.IsNullOrEmpty(device.DeviceName) ? typeof(StatusSummariesByTimeperiod).Name : string.Format("{0}_{1}", typeof(StatusSummariesByTimeperiod).Name, device.DeviceName);
            // If the summary type matches neither branch, no data source is registered, but the
            // columns are still built.
            if (summaryType == typeof(StatusSummaryType))
            {
                // .Date drops the time of day, so the data source and the columns both start at
                // midnight.
                BuildDataSourceOfStatus(deviceid, frequency, startDate.Date, filename);
            }
            else if (summaryType == typeof(PowerSummaryType))
            {
                BuildDataSourceOfPower(deviceid, frequency, startDate.Date, filename);
            }

            BuildColumnSettings(frequency, startDate.Date);
        }

        private void BuildDataSourceOfStatus(Guid deviceId, Frequency frequency, DateTime startDate, string filename)
        {
            // Built outside the lambda and captured, so each row created per query is seeded with
            // the same period keys the columns use.
            var timeFrequency = TimeFrequency.CreateBy(frequency, startDate);
            DataFrom<NodeProvider>((query, provider) =>
            {
                // The query runs each time the data source is invoked, using the device id,
                // frequency and start date captured here.
                IEnumerable<StatusSummaryPerFrequency> summaries =
                    provider.GetStatusSummariesByTimeSeries(frequency, deviceId, startDate);

                // Makes one row per status category. summaries is enumerated once for each
                // category.
                var result = StatusCategories
                    .Select(category =>
                        {
                            var entry = new StatusSummariesByTimeperiod(timeFrequency);
                            var key = "report.status.summary.detail.type." + category.Name;
                            entry.Category = X(key);
                            // Aggregate writes into the dictionary the constructor seeded and
                            // returns that same dictionary, so unmatched periods stay null.
                            entry.PercentByTimeperiod = summaries
                                .Aggregate(entry.PercentByTimeperiod, (acc, summary) =>
                                    {
                                        // Must use the same format as the constructor and
                                        // BuildColumnSettings. A summary whose date is not among
                                        // the periods is added as an extra key, and no column
                                        // shows it.
                                        var dateKey = summary.Date.ToString("yyyy-MM-dd");
                                        var min = category.GetMinutes(summary);
                                        // A null minute count leaves the seeded null, so that cell
                                        // stays empty.
                                        if (min.HasValue)
                                        {
                                            // The cast forces floating-point division. For
                                            // example, 360 critical minutes out of 1440 gives
                                            // 0.25, which the column shows as a percentage;
                                            // without the cast, integer division would give 0.
                                            acc[dateKey] = (double)min.Value / summary.TotalMinutesInPeriod;
                                        }
                                        return acc;
                                    });
                        return entry;
                        });

                return result;
            }, filename);
        }

        private void BuildDataSourceOfPower(Guid deviceId, Frequency frequency, DateTime startDate, string filename)
        {
            var timeFrequency = TimeFrequency.CreateBy(frequency, startDate);
            DataFrom<NodeProvider>((query, provider) =>
            {
                // Select is lazy, so each raw record is wrapped again every time summaries is
                // enumerated, once per power category.
                IEnumerable<PowerSummaryPerFrequencyWithoutSleep> summaries =
                    provider.GetPowerSummariesByTimeSeries(frequency, deviceId, startDate)
                        .Select(s => new PowerSummaryPerFrequencyWithoutSleep(s));

                // Same row construction as the status builder, driven by PowerCategories, so power
                // tables get five rows in that array's order.
                var result = PowerCategories
                    .Select(category =>
                    {
                        var entry = new StatusSummariesByTimeperiod(timeFrequency);
                        var key = "report.status.summary.detail.type." + category.Name;
                        entry.Category = X(key);

                        entry.PercentByTimeperiod = summaries
                            .Aggregate(entry.PercentByTimeperiod, (acc, summary) =>
                            {
                                var dateKey = summary.Date.ToString("yyyy-MM-dd");

                                var min = category.GetMinutes(summary);
                                if (min.HasValue)
                                {
                                    // Same ratio as for status, such as 720 power-down minutes out
                                    // of 1440 giving 0.5.
                                    acc[dateKey] = (double)min.Value / summary.TotalMinutesInPeriod;
                                }
                                return acc;
                            });
                        return entry;
                    });

                return result;
            }, filename);
        }

        /// <summary>
        /// Returns the later of the last daily summary date and today. If the last summary was
        /// yesterday, today is used; if it is tomorrow, it is kept. Any time part is kept here, and
        /// callers strip it with .Date.
        /// </summary>
        private static DateTime GetTableStartDate(NodeProvider provider)
        {
            var startDate = provider.GetLastDailyStatusSummaryDate();
            if (startDate < DateTime.Now.Date)
            {
                startDate = DateTime.Now.Date;
            }
            return startDate;
        }

        /// <summary>
        /// Builds a category column followed by one column per period. Calling it again calls Table
        /// again with a new column set.
        /// </summary>
        public void BuildColumnSettings(Frequency frequency, DateTime startDate)
        {
            var timeFrequency = TimeFrequency.CreateBy(frequency, startDate);
            // The first column shows each row's localized category label.
            var temp = new List<ColumnSettings>
                {
                    Column<string>(model => model.Category, X("report.status.summary.detail.table.header"))
                };

            // The periods come from a TimeFrequency built with the same frequency and start date
            // as the rows, so every column key exists in each row's dictionary.
            var result = timeFrequency.MakeTimePeriods().Aggregate(temp, (list, date) =>
            {
                // key is declared inside the lambda, so each column's accessor captures its own
                // date rather than sharing one variable.
                var key = date.ToString("yyyy-MM-dd");
                // The dictionary indexer throws if the key is missing, which the shared seeding
                // rules out. The header text comes from the period's localized label.
                list.Add(Column<double?>(model => model.PercentByTimeperiod[key], timeFrequency.ToL10n(date), dataType: "formatAsPercent"));
                return list;
            });
            Table(result.ToArray());
        }
    }
}
