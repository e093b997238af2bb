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
        /// Splits range into consecutive half-open periods [range[i], range[i+1]); n points give up
        /// to n-1 summaries, and fewer than two points give an empty result.
        /// </summary>
        public IEnumerable<PowerSummaryPerFrequency> GetPowersOfDeviceByFrequency(DateTime[] range, Guid deviceId)
        {
            var powersByFrequency = new List<PowerSummaryPerFrequency>();
            for(var index = 0; index < range.Length - 1; index++)
            {
                var lower = range[index];
                var upper = range[index + 1];
                // GroupBy on a constant folds all matching rows into one group so sums and maxima
                // come from a single query; a period with no rows yields no group, so it adds
                // nothing and later summaries shift position.
                powersByFrequency.AddRange(
                    db.SYS_DeviceDailyStatusSummaries.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper)
                    .GroupBy(s => true)
                    .Select(g => new PowerSummaryPerFrequency
                    {
                        SumNoResponse = g.Sum(s => s.StatusNoresponseMinutes),
                        SumDown = g.Sum(s => s.StatusDownMinutes),
                        SumSleep = g.Sum(s => s.StatusSleepMinutes),
                        SumUp = g.Sum(s => s.StatusUpMinutes),
                        SumUnknown = g.Sum(s => s.StatusUnknownMinutes),
                        SumConflict = g.Sum(s => s.StatusConflictMinutes),
                        MaxNoResponse = g.Max(s => s.StatusNoresponseMinutes),
                        MaxDown = g.Max(s => s.StatusDownMinutes),
                        MaxSleep = g.Max(s => s.StatusSleepMinutes),
                        MaxUp = g.Max(s => s.StatusUpMinutes),
                        MaxUnknown = g.Max(s => s.StatusUnknownMinutes),
                        MaxConflict = g.Max(s => s.StatusConflictMinutes)
                    })
                );
            }
            // One database round trip per period.
            return powersByFrequency;
        }
    }
}
