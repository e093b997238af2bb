/*
 * Entity Framework access to the queued mail notification table, using the context that
 * DbDisposable supplies as db. It reads, adds and removes rows, and DeQueue pairs a read of the
 * first row with its deletion. Save failures during deletion are logged as warnings and not
 * thrown.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.Mail.DbModel;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Manager.Mail
{
    class DbAccessor : DbDisposable<MailNotificationDbContext>
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        public IQueryable<MailNotificationEntity> GetMailNotifications()
        {
            // Returns an unexecuted query; rows are fetched only when the caller enumerates it,
            // which must happen while this accessor's context is alive.
            return db.SYS_MailNotifications;
        }

        public MailNotificationEntity GetMailNotification()
        {
            // There is no ordering, so which row counts as first is left to the database; an empty
            // table gives null.
            return db.SYS_MailNotifications.FirstOrDefault();
        }

        public MailNotificationEntity DeQueue()
        {
            // The row is returned even when its deletion fails and is only logged, so it may still
            // be in the table.
            var rt = GetMailNotification();
            if (rt == null) return null;

            DeleteMailNotification(rt.Id);
            return rt;
        }

        public MailNotificationEntity AddMailNotification(MailNotificationEntity entity)
        {
            return AddEntity(entity, () => null);
        }

        public void DeleteMailNotification(Guid id)
        {
            // Find looks in the context's tracked entities before the database; an unknown id
            // returns without error.
            var old = db.SYS_MailNotifications.Find(id);
            if (old == null) return;

            db.SYS_MailNotifications.Remove(old);
            try
            {
                db.SaveChanges();
            }
            catch(Exception ex)
            {
                s_logger.Warn("can't delete {0} {1} unexpert error {2}", old.Id, old.Subject, ex.Message);
            }
        }

        public void DeleteMailNotifications(IEnumerable<Guid> ids)
        {
            // All removals are saved by one SaveChanges, so the batch is stored or rejected
            // together; unknown ids are skipped.
            foreach(var id in ids)
            {
                var old = db.SYS_MailNotifications.Find(id);
                if (old != null)
                {
                    db.SYS_MailNotifications.Remove(old);
                }
            }

            try
            {
                db.SaveChanges();
            }
            catch(Exception ex)
            {
                s_logger.Warn("can't delete range of notifications, unexpert error {0}", ex.Message);
            }
        }

    }
}
