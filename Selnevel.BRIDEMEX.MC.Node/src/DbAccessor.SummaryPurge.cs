/*
 * Deletes one device's daily status summary rows dated before a cutoff, saving through the shared
 * database context only when at least one row matches.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using System;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Node.DBModel;

namespace Selnevel.BRIDEMEX.MC.Node
{
    internal partial class DbAccessor : DbDisposable<NodeDbContext>
    {
        public void DeleteDeviceDailyStatusSummariesBeforeSpecificTime(Guid deviceId, DateTime i_until)
        {
            // Strict less-than keeps a row dated exactly at i_until.
            IQueryable<DeviceDailyStatusSummaryEntity> query =
                 this.db.SYS_DeviceDailyStatusSummaries.Where(
                 line => line.DeviceId == deviceId && line.Date < i_until);
            if (query.Count() != 0)
            {
                this.db.SYS_DeviceDailyStatusSummaries.RemoveRange(query);
                this.db.SaveChanges();
            }
        }
    }
}
