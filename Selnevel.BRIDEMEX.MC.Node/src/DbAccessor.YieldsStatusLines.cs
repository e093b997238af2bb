/*
 * Reads and writes device counters, yields, status lines and daily status summaries through the
 * Entity Framework context db. The two counter methods build aggregate queries: one runs a query
 * for each pair of adjacent range boundaries and collects the results, and the other returns a
 * deferred query grouped by region. The yield methods wrap composite-key Find calls and
 * cutoff-filtered ordered queries, and they route upserts through AddOrUpdateEntity. Status lines
 * and daily summaries keep one row per device flagged IsLast, and the add and set methods move
 * that flag inside a single SaveChanges call.
 */
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;


namespace Selnevel.BRIDEMEX.MC.Node
{
    using Selnevel.BRIDEMEX.MC.Commons.DbUtils;

    using Selnevel.BRIDEMEX.MC.Node.DBModel;

    using Newtonsoft.Json;

    internal partial class DbAccessor : DbDisposable<NodeDbContext>
    {
        /// <summary>
        /// Get DeviceCounter for Map usage. Result will be grouped by specific span days.
        /// </summary>
        /// <param name="range">1....</param>
        /// <param name="devices"></param>
        /// <returns></returns>
        public IEnumerable<DeviceCounterSummaryByFreqency> GetDeviceCountersSummayByFrequency(DateTime[] range, IEnumerable<Guid> devices)
        {
            // Each pair of adjacent boundaries forms a half-open period, so n boundaries give n-1
            // periods. For example, boundaries d0, d1, d2 give [d0,d1) and [d1,d2). A range of
            // zero or one element runs no loop and returns an empty list.
            List<DeviceCounterSummaryByFreqency> summaries
                = new List<DeviceCounterSummaryByFreqency>();
            for (int i = 0, count = range.Length - 1; i < count; ++i)
            {
                var lower = range[i];
                var upper = range[i + 1];
                // GroupBy on a constant puts every matching row into one group, so all three sums
                // come from a single query per period. A period with no matching rows yields no
                // group, so no summary is added for it, and the result can be shorter than the
                // number of periods.
                foreach (var s in db.SYS_DeviceDailyCounters
                    .Where(c => devices.Contains(c.DeviceId) && lower <= c.Date && c.Date < upper)
                    .GroupBy(c => true)
                    .Select(g =>
                        new DeviceCounterSummaryByFreqency
                        {
                            StartDate = lower,
                            C00 = g.Sum(c => c.C00) ?? 0,
                            C03 = g.Sum(c => c.C03) ?? 0,
                            C09 = g.Sum(c => c.C09) ?? 0,
                        }))
                {
                    summaries.Add(s);
                }
            }
            // The list is already materialized, so enumerating it again does not query the
            // database.
            return summaries;
        }

        /// <summary>
        /// Get Device Summary
        /// This is for Map
        /// </summary>
        /// <param name="lower"></param>
        /// <param name="upper"></param>
        /// <param name="deviceQuery"></param>
        /// <returns></returns>
        public IQueryable<DeviceCounterSummaryById> GetDeviceCountersSummaryByRegion(DateTime lower, DateTime upper, Query deviceQuery)
        {
            var devices = db.SYS_Devices.ExecuteQuery(deviceQuery);
            // Counters are limited to the half-open window lower <= Date < upper.
            var counters = from c in db.SYS_DeviceDailyCounters
                           where lower <= c.Date && c.Date < upper
                           select c;
            // The join keeps only counters whose DeviceId is among the selected devices, and the
            // sums are then totalled per RegionId, which is returned as ForeignKey. Regions with
            // no matching counters produce no row. Nothing runs until the caller enumerates the
            // result.
            return from s in
                       (from device in devices
                        join counter in counters
                        on device.DeviceId equals counter.DeviceId
                        select new
                        {
                            Device = device,
                            Counter = counter
                        })
                   group s by s.Device.RegionId into g
                   select new DeviceCounterSummaryById
                   {
                       ForeignKey = g.Key,
                       C00 = g.Sum(c => c.Counter.C00) ?? 0,
                       C03 = g.Sum(c => c.Counter.C03) ?? 0,
                       C09 = g.Sum(c => c.Counter.C09) ?? 0,
                   };
        }

        public IQueryable<DeviceYieldEntity> GetDeviceYield()
        {
            return db.SYS_DeviceYields;
        }

        /// <summary>
        /// The Find arguments follow the entity's key order (DeviceId, Type, Index). The method
        /// returns null when no row matches.
        /// </summary>
        public DeviceYieldEntity GetDeviceYield(Guid i_deviceId, string i_type, string i_index)
        {
            return db.SYS_DeviceYields.Find(i_deviceId, i_type, i_index);
        }

        public DeviceYieldEntity SetDeviceYield(DeviceYieldEntity i_entity)
        {
            // The UTC timestamp is set before the upsert, so both the insert path and the update
            // path store it.
            i_entity.LastModified = DateTime.UtcNow;
            // The callback looks up the stored row by its composite key, so AddOrUpdateEntity can
            // tell an insert from an update.
            return AddOrUpdateEntity(i_entity, () =>
            {
                return GetDeviceYield(i_entity.DeviceId, i_entity.Type, i_entity.Index);
            });
        }

        public DeviceYieldEntity DeleteDeviceYield(Guid i_deviceId, string i_type, string i_index)
        {
            // The row is located by the same composite key, removed and committed at once, and the
            // removed entity is returned.
            var result = db.SYS_DeviceYields.Remove(GetDeviceYield(i_deviceId, i_type, i_index));
            db.SaveChanges();
            return result;
        }

        public DeviceDailyYieldEntity GetDeviceDailyYield(Guid i_deviceId, string i_type, string i_index, DateTime i_at)
        {
            return db.SYS_DeviceDailyYields.Find(i_deviceId, i_type, i_index, i_at);
        }

        public void AddOrUpdateDeviceDailyYield(DeviceDailyYieldEntity entity)
        {
            this.AddOrUpdateEntity(entity, () => GetDeviceDailyYield(entity.DeviceId, entity.Type, entity.Index, entity.At));
        }

        /// <summary>
        /// Rows from the cutoff onward come back oldest first as a deferred query. Any further LINQ
        /// the caller applies through IEnumerable runs in memory.
        /// </summary>
        public IEnumerable<DeviceDailyYieldEntity> GetDeviceDailyYields(Guid deviceId, DateTime epoc)
        {
            return from y in db.SYS_DeviceDailyYields
                   where y.DeviceId == deviceId && y.At >= epoc
                   orderby y.At
                   select y;
        }

        public IEnumerable<DeviceDailyYieldEntity> GetDeviceDailyYields(Guid deviceId, string type, DateTime epoc)
        {
            return from y in db.SYS_DeviceDailyYields
                   where y.DeviceId == deviceId && y.Type == type && y.At >= epoc
                   orderby y.At
                   select y;
        }

        /// <summary>
        /// Unlike the two overloads above, this one orders newest first.
        /// </summary>
        public IEnumerable<DeviceDailyYieldEntity> GetDeviceDailyYields(Guid deviceId, string type, string index, DateTime epoc)
        {
            return from y in db.SYS_DeviceDailyYields
                   where y.DeviceId == deviceId && y.Type == type && y.Index == index && y.At >= epoc
                   orderby y.At descending
                   select y;
        }

        public void PurgeDeviceDailyYields(DateTime epoc)
        {
            var dailyYields = from d in db.SYS_DeviceDailyYields
                              where d.At < epoc
                              select d;
            // Any() skips the delete, the SaveChanges call and the log line when nothing is older
            // than the cutoff.
            if (dailyYields != null && dailyYields.Any())
            {
                db.SYS_DeviceDailyYields.RemoveRange(dailyYields);
                db.SaveChanges();
                s_logger.Info("delete DeilyYields: until {0}", epoc);
            }
        }

        #region DeviceStatusLine
        /// <summary>
        /// The current IsLast line is fetched before the new line is marked, so the old flag is
        /// cleared and the new line is inserted in one SaveChanges. This keeps a single IsLast line
        /// per device.
        /// </summary>
        public DeviceStatusLineEntity AddDeviceStatusLine(DeviceStatusLineEntity i_entity)
        {
            var originalLastLineEntity = GetLastDeviceStatusLine(i_entity.DeviceId);
            if (originalLastLineEntity != null)
            {
                originalLastLineEntity.IsLast = false;
                db.Entry(originalLastLineEntity).State = EntityState.Modified;
            }
            i_entity.IsLast = true;
            db.Entry(i_entity).State = EntityState.Added;
            db.SaveChanges();
            return i_entity;
        }

        /// <summary>
        /// A null input returns null without touching the context. Otherwise every column of the
        /// entity is written back.
        /// </summary>
        public DeviceStatusLineEntity UpdateDeviceStatusLine(DeviceStatusLineEntity i_entity)
        {
            if (i_entity == null)
            {
                return null;
            }
            db.Entry(i_entity).State = EntityState.Modified;
            db.SaveChanges();
            return i_entity;
        }

        public IQueryable<DeviceStatusLineEntity> GetDeviceStatusLines()
        {
            return db.SYS_DeviceStatusLines;
        }

        public IQueryable<DeviceStatusLineEntity> GetDeviceStatusLines(Guid deviceId, DateTime start, DateTime end)
        {
            // This is an overlap test against [start, end), where an open line has a null End. For
            // example, a line from 10:00 to 12:00 matches a window from 11:00 to 15:00 because
            // 10:00 < 15:00 and 12:00 > 11:00.
            return from line in db.SYS_DeviceStatusLines
                   where line.DeviceId == deviceId && line.Start < end && (line.End == null || line.End > start)
                   orderby line.Start descending
                   select line;
        }

        public DeviceStatusLineEntity GetLastDeviceStatusLine(Guid deviceId)
        {
            return db.SYS_DeviceStatusLines.FirstOrDefault(s => s.DeviceId == deviceId && s.IsLast == true);
        }

        public DeviceStatusLineEntity GetDeviceStatusLine(Guid deviceId, DateTime startAtLocal)
        {
            // The key is the device and the line's local start time.
            return db.SYS_DeviceStatusLines.Find(deviceId, startAtLocal);
        }

        public void DeleteStatusLineBeforeSpecificTime(Guid deviceId, DateTime beforeLocalTime)
        {
            var lines = from line in db.SYS_DeviceStatusLines
                        where
                            line.DeviceId == deviceId &&
                            line.Start < beforeLocalTime
                        select line;
            // If the deleted lines include the IsLast line, GetLastDeviceStatusLine returns null
            // afterwards, and the next AddDeviceStatusLine simply inserts a new line.
            if (lines.Count() != 0)
            {
                db.SYS_DeviceStatusLines.RemoveRange(lines);
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Same cutoff delete as above, applied to every device at once.
        /// </summary>
        public void DeleteStatusLineBeforeSpecificTime(DateTime beforeLocalTime)
        {
            var lines = from line in db.SYS_DeviceStatusLines
                        where
                            line.Start < beforeLocalTime
                        select line;
            if (lines.Count() != 0)
            {
                db.SYS_DeviceStatusLines.RemoveRange(lines);
                db.SaveChanges();
            }
        }
        #endregion
        #region DailyStatus
        public IQueryable<DeviceDailyStatusSummaryEntity> GetDeviceDailyStatusSummaries()
        {
            return db.SYS_DeviceDailyStatusSummaries;
        }
        public DeviceDailyStatusSummaryEntity GetDeviceDailyStatusSummary(Guid deviceId, DateTime local)
        {
            return db.SYS_DeviceDailyStatusSummaries.Find(deviceId, local);
        }
        public DeviceDailyStatusSummaryEntity GetLastDeviceDailyStatusSummary(Guid deviceId)
        {
            return db.SYS_DeviceDailyStatusSummaries.FirstOrDefault(s => s.DeviceId == deviceId && s.IsLast == true);
        }

        /// <summary>
        /// There are three cases. With no earlier summary, the input is inserted. With an earlier
        /// summary for a different Date, the old row loses IsLast and the input is added. With the
        /// same Date, the input's values are copied into the tracked row and that row is updated.
        /// In the last case the input itself is never attached, yet it is still what the method
        /// returns.
        /// </summary>
        public DeviceDailyStatusSummaryEntity SetDeviceDailyStatusSummary(DeviceDailyStatusSummaryEntity i_entity)
        {
            i_entity.IsLast = true;
            var original = GetLastDeviceDailyStatusSummary(i_entity.DeviceId);
            if (original != null)
            {
                if (original.Date != i_entity.Date)
                {
                    original.IsLast = false;
                    db.Entry(original).State = EntityState.Modified;
                    db.Entry(i_entity).State = EntityState.Added;
                }
                else
                {
                    original.CopyFrom(i_entity);
                    db.Entry(original).State = EntityState.Modified;
                }
            }
            else
            {
                db.Entry(i_entity).State = EntityState.Added;
            }
            db.SaveChanges();
            return i_entity;
        }

        public DeviceDailyStatusSummaryEntity UpdateDeviceDailyStatusSummary(DeviceDailyStatusSummaryEntity i_entity)
        {
            db.Entry(i_entity).State = EntityState.Modified;
            db.SaveChanges();
            return i_entity;
        }

        /// <summary>
        /// Max over a non-nullable DateTime throws on an empty table. The catch turns that
        /// exception, or any other, into DateTime.MinValue.
        /// </summary>
        public DateTime GetLastDailyStatusSummaryDate()
        {
            try
            {
                return db.SYS_DeviceDailyStatusSummaries.Max(s => s.Date);
            }
            catch
            {
                return DateTime.MinValue;
            }
        }
        #endregion
    }
}
