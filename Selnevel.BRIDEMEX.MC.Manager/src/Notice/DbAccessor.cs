/*
 * Wraps the notification rule table of the context held by the base class. Queries return
 * IQueryable so callers can refine them before they run, while single lookups and deletion block
 * on the async Entity Framework calls.
 */
using System;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.Notice.DbModel;

namespace Selnevel.BRIDEMEX.MC.Manager.Notice
{
    class DbAccessor : DbDisposable<NotificationRuleDbContext>
    {
        public IQueryable<NotificationRuleEntity> GetNotifications()
        {
            return db.SYS_Notifications;
        }

        public IQueryable<NotificationRuleEntity> GetNotifications(string category)
        {
            return db.SYS_Notifications.Where(n => n.Category == category);
        }

        /// <summary>
        /// Blocks on FindAsync and returns null when no row has this id.
        /// </summary>
        internal NotificationRuleEntity GetNotification(Guid id)
        {
            var task = db.SYS_Notifications.FindAsync(id);
            task.Wait();
            return task.Result;
        }

        public NotificationRuleEntity SetNotification(NotificationRuleEntity entity)
        {
            // Hands the base helper a lambda that re-reads the row by the entity's own id.
            return AddOrUpdateEntity(entity, () => GetNotification(entity.NotificationId));
        }

        public void DeleteNotification(Guid id)
        {
            var entity = db.SYS_Notifications.Find(id);
            // An unknown id is ignored, so deleting twice does nothing.
            if (entity != null)
            {
                db.SYS_Notifications.Remove(entity);
                db.SaveChangesAsync().Wait();
            }
        }
    }
}
