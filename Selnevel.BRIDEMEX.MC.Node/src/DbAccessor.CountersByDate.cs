using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Node.DBModel;

namespace Selnevel.BRIDEMEX.MC.Node
{
    internal partial class DbAccessor : DbDisposable<NodeDbContext>
    {
        /// <summary>
        /// One entry per interval [range[i], range[i + 1]) that has daily counters of the devices,
        /// dated with the interval's start and holding the sum of each of the 40 counters.
        /// </summary>
        public IEnumerable<CounterByDate> GetDeviceCountersByFrequency(DateTime[] range, IEnumerable<Guid> deviceIds)
        {
            var ids = deviceIds.ToList();
            var result = new List<CounterByDate>();
            for (var i = 0; i < range.Length - 1; i++)
            {
                var lower = range[i];
                var upper = range[i + 1];
                var rows = db.SYS_DeviceDailyCounters.Where(c => ids.Contains(c.DeviceId) && lower <= c.Date && c.Date < upper).ToList();
                if (rows.Any())
                {
                    result.Add(rows.Select(r => new CounterByDate { Date = lower, Count = r.GetCounts() }).Aggregate((a, b) => a.Add(b)));
                }
            }
            return result;
        }
    }
}
