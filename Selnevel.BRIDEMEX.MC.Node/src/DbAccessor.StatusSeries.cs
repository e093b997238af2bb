/*
 * Totals a device's per-level status minutes from its daily summaries, once for each interval
 * between consecutive boundaries in range. Each interval runs one query against the daily-summary
 * table, and the results are collected in boundary order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Node
{
    partial class DbAccessor : DbDisposable<NodeDbContext>
    {
        public IEnumerable<StatusSummaryPerFrequency> GetStatusesOfDeviceByFrequency( DateTime[] range, Guid deviceId )
        {
            var result = new List<Model.StatusSummaryPerFrequency>();
            // With n boundaries there are n - 1 intervals. Fewer than two boundaries yields an
            // empty list.
            for ( int i = 0, j = range.Length - 1; i < j; i++ )
            {
                var lower = range[i];
                // The upper bound is exclusive, so a day that falls on a shared boundary is
                // counted only in the later interval.
                var upper = range[i + 1];
                // Grouping by a constant folds all matching rows into one group. An interval with
                // no rows yields no group, so it has no entry rather than zeros.
                var query = from c in this.db.SYS_DeviceDailyStatusSummaries
                            where c.DeviceId == deviceId && c.Date >= lower && c.Date < upper
                            group c by true into g
                                select new
                                    {
                                        SumCritical = g.Sum(s => s.LevelCriticalMinutes),
                                        SumError = g.Sum(s => s.LevelErrorMinutes),
                                        SumWarning = g.Sum(s => s.LevelWarningMinutes),
                                        SumNone = g.Sum(s => s.LevelNoneMinutes),
                                        SumUnknown = g.Sum(s => s.LevelUnknownMinutes),
                                        MaxCritical = g.Max(s => s.LevelCriticalMinutes),
                                        MaxError = g.Max(s => s.LevelErrorMinutes),
                                        MaxWarning = g.Max(s => s.LevelWarningMinutes),
                                        MaxNone = g.Max(s => s.LevelNoneMinutes),
                                        MaxUnknown = g.Max(s => s.LevelUnknownMinutes),
                                    };
                foreach ( var item in query.AsEnumerable().Select(n => new StatusSummaryPerFrequency
                    {
                        Date = lower, TotalMinutesInPeriod = (int)(upper - lower).TotalMinutes,
                        CriticalMinutes = n.SumCritical, ErrorMinutes = n.SumError, WarningMinutes = n.SumWarning, NoneMinutes = n.SumNone, UnknownMinutes = n.SumUnknown
                    }) )
                {
                    result.Add( item );
                }
            }
            return result;
        }
    }
}
