/*
 * Builds a series of totals for one chosen daily counter of one device, grouped into buckets set
 * by a caller-supplied array of time boundaries. Each pair of neighbouring boundaries forms a
 * half-open interval. For each interval, a query over the device's daily counter rows projects the
 * column picked by the index into a date/count pair. That query is then collapsed into one
 * aggregated row, stamped with the interval's lower bound. Each interval issues its own database
 * query when its result is enumerated, and the rows are gathered into a list in interval order.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Node.DBModel;

#endregion

namespace Selnevel.BRIDEMEX.MC.Node
{
    internal partial class DbAccessor : DbDisposable<NodeDbContext>
    {
        /// <summary>
        /// The range array holds bucket boundaries, so n boundaries give n-1 intervals and at most
        /// n-1 results. An empty or one-element array returns an empty list, and a null array
        /// throws on range.Length. Index picks one of the columns C00 to C39; any other value
        /// yields only null counts. Boundaries are expected to rise: if a lower bound is not below
        /// its upper bound, that interval matches no rows and adds nothing.
        /// </summary>
        public IEnumerable<CounterByFrequency> GetCountersOfDeviceByFrequency(DateTime[] range, Guid deviceId, int index)
        {
            // Filled in interval order. An interval with no rows for the device adds no entry, so
            // positions in this list need not line up with positions in range.
            var counters = new List<CounterByFrequency>();

            // Stops at Length - 1 because each pass reads range[i + 1] as the upper bound.
            for (var i = 0; i < range.Length - 1; i++)
            {
                // Declared inside the loop so each query's lambdas capture this pass's bounds. The
                // query runs before the next pass anyway, because the foreach below enumerates it.
                // For boundaries t0, t1, t2, the passes cover [t0, t1) and then [t1, t2).
                var lower = range[i];
                var upper = range[i + 1];

                // Only the selected column differs between cases. The device and date filter is
                // the same in every branch, and each branch yields rows with the same shape for
                // the aggregation below.
                IQueryable<DateNCount> q;

                // Each branch names its column directly inside the expression, because the query
                // provider must see a concrete property it can translate to a column.
                switch(index)
                {
                    // Index 0 maps to C00, and so on up to index 39 mapping to C39. Lower <= Date
                    // < upper keeps a row on a boundary in exactly one interval: the one that
                    // starts there.
                    case 0:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C00 });
                        break;
                    case 1:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C01 });
                        break;
                    case 2:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C02 });
                        break;
                    case 3:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C03 });
                        break;
                    case 4:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C04 });
                        break;
                    case 5:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C05 });
                        break;
                    case 6:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C06 });
                        break;
                    case 7:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C07 });
                        break;
                    case 8:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C08 });
                        break;
                    case 9:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C09 });
                        break;
                    case 10:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C10 });
                        break;
                    case 11:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C11 });
                        break;
                    case 12:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C12 });
                        break;
                    case 13:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C13 });
                        break;
                    case 14:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C14 });
                        break;
                    case 15:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C15 });
                        break;
                    case 16:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C16 });
                        break;
                    case 17:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C17 });
                        break;
                    case 18:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C18 });
                        break;
                    case 19:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C19 });
                        break;
                    case 20:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C20 });
                        break;
                    case 21:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C21 });
                        break;
                    case 22:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C22 });
                        break;
                    case 23:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C23 });
                        break;
                    case 24:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C24 });
                        break;
                    case 25:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C25 });
                        break;
                    case 26:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C26 });
                        break;
                    case 27:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C27 });
                        break;
                    case 28:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C28 });
                        break;
                    case 29:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C29 });
                        break;
                    case 30:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C30 });
                        break;
                    case 31:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C31 });
                        break;
                    case 32:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C32 });
                        break;
                    case 33:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C33 });
                        break;
                    case 34:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C34 });
                        break;
                    case 35:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C35 });
                        break;
                    case 36:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C36 });
                        break;
                    case 37:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C37 });
                        break;
                    case 38:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C38 });
                        break;
                    case 39:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = c.C39 });
                        break;
                    // Indexes outside 0 to 39, negatives included, still match the device's rows
                    // but project a null count. An interval with rows therefore yields an entry
                    // whose Count is null, while one without rows yields nothing.
                    default:
                        q = db.SYS_DeviceDailyCounters.Where(c => c.DeviceId == deviceId && lower <= c.Date && c.Date < upper).Select(c => new DateNCount { Date = c.Date, Count = (long?)null });
                        break;
                }

                // Grouping on the constant true puts every row of the interval into one group.
                // With no rows there is no group, so nothing is added. Max of a nullable column is
                // null only when every value in the group is null, so Count becomes null in that
                // case and the sum otherwise. This makes the all-null result null no matter what
                // Sum gives for it. Example: values 2, null and 5 give Sum 7 and Max 5, so Count
                // is 7; values null and null give Count null. Date is the lower bound, not any
                // row's own date.
                foreach(var r in q.GroupBy(c => true, c => new
                                                                {
                                                                    c.Count
                                                                }).Select(c => new
                                                                               {
                                                                                   Sum = c.Sum(d => d.Count),
                                                                                   Max = c.Max(d => d.Count)
                                                                               }).Select(c => new CounterByFrequency
                                                                                              {
                                                                                                  Date = lower,
                                                                                                  Count = c.Max == default(long?) ? c.Max : c.Sum
                                                                                              }))
                {
                    // This runs at most once per interval, since the constant-key grouping gives
                    // zero or one result row.
                    counters.Add(r);
                }
            } 
            // The list is already materialized, so no query is deferred beyond this call. Callers
            // that need one entry per interval must match entries back by Date.
            return counters;
        }
    }
}
