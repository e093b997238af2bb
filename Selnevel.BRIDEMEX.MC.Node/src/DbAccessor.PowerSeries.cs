/*
 * Sums a device's daily status minutes over consecutive date periods, querying the daily summary
 * table once per period and collecting one power summary for each period that has rows.
 */
using System;
using System.Data.Entity;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Core;

namespace Selnevel.BRIDEMEX.MC.Node
{
    internal partial class DbAccessor : DbDisposable<NodeDbContext>
    {
        /// <summary>
        /// Consecutive entries of range bound half-open periods [lower, upper), so n boundaries
        /// give n-1 periods; fewer than two boundaries return an empty list.
        /// </summary>
        public IEnumerable<PowerSummaryPerFrequency> GetPowersOfDeviceByFrequency(DateTime[] range, Guid deviceId)
        {
            var powersByFrequency = new List<PowerSummaryPerFrequency>();
            for(var index = 0; index < range.Length - 1; index++)
            {
                var lower = range[index];
                var upper = range[index + 1];
                // Whole minutes in the period, truncated by the cast; for example, boundaries one
                // day apart give 1440 whatever rows exist.
                var total = (int)(upper - lower).TotalMinutes;
                // GroupBy on a constant folds all matching rows into one group so the sums
                // come from a single query; a period with no rows yields no group, so it adds
                // nothing and later summaries shift position.
                powersByFrequency.AddRange(
                    db.SYS_DeviceDailyStatusSummaries.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper)
                    .GroupBy(s => true)
                    .Select(g => new PowerSummaryPerFrequency
                    {
                        NoResponseMinutes = g.Sum(s => s.StatusNoresponseMinutes),
                        PowerDownMinutes = g.Sum(s => s.StatusDownMinutes),
                        SleepMinutes = g.Sum(s => s.StatusSleepMinutes),
                        PowerUpMinutes = g.Sum(s => s.StatusUpMinutes),
                        UnknownMinutes = g.Sum(s => s.StatusUnknownMinutes),
                        ConflictMinutes = g.Sum(s => s.StatusConflictMinutes),
                        Date = lower,
                        TotalMinutesInPeriod = total
                    })
                );
            }
            // Each summary carries its period start in Date, which is how a result can be matched
            // back to its period.
            return powersByFrequency;
        }
    }
}
