/*
 * Maps notification rule rows to NotificationRule models and back through a DbAccessor, and tells
 * per-category observers when rules change. The observers live in a static dictionary shared by
 * every provider instance and guarded by one lock. Each write (set, duplicate, delete) calls
 * Update with the affected category after the database call returns. ModelToEntity loads any
 * existing row before copying fields, so saving a known id edits that row instead of building a
 * fresh one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.StringUtils;
using Selnevel.BRIDEMEX.MC.Manager.Notice.DbModel;
using Selnevel.BRIDEMEX.MC.Manager.Notice.Model;
using System.Data.Entity;

namespace Selnevel.BRIDEMEX.MC.Manager.Notice
{
    public class NotificationRuleProvider : ProviderDisposable
    {
        /// <summary>
        /// Maps each category to its callbacks; static, so a subscription made through one provider
        /// fires on writes made through any other.
        /// </summary>
        static IDictionary<string, ICollection<Action>> s_observers = new Dictionary<string, ICollection<Action>>();
        static object s_locker = new object();
        readonly DbAccessor db;

        public NotificationRuleProvider() : base(new DbAccessor())
        {
            // The base constructor receives the accessor, and the cast keeps a typed reference to
            // it.
            this.db = this.DbAccessor as DbAccessor;
        }


        public static void Subscribe(string category, Action observer)
        {
            lock (s_locker)
            {
                // A category entry is created on first subscribe and never removed; adding the
                // same action twice makes it run twice.
                if (!s_observers.ContainsKey(category)) { s_observers.Add(category, new List<Action>()); }
                s_observers[category].Add(observer);
            }
        }

        public static void UnSubscribe(string category, Action observer)
        {
            lock (s_locker)
            {
                // List.Remove drops one occurrence only; unknown categories are ignored.
                if (s_observers.ContainsKey(category)) { s_observers[category].Remove(observer); }
            }
        }

        public static void Update(string category)
        {
            Action[] observers = null;
            lock (s_locker)
            {
                // A null category, as from deleting an id that no longer exists, notifies nobody;
                // ContainsKey would throw on null.
                if (category != null && s_observers.ContainsKey(category))
                {
                    // Snapshot taken under the lock and run outside it, so an observer may
                    // subscribe or unsubscribe without a deadlock or a changed-collection error.
                    observers = s_observers[category].ToArray();
                }
            }
            if (observers != null)
            {
                // Observers run synchronously on the caller's thread; an exception from one stops
                // the rest and reaches the caller.
                foreach (var observer in observers) { observer(); }
            }
        }


        public IEnumerable<NotificationRule> GetNotifications(string category)
        {
            var task = db.GetNotifications(category).ToListAsync();
            task.Wait();
            // Select is lazy, so the entities are mapped again each time the result is enumerated.
            return task.Result.Select(EntityToModel);
        }

        public IEnumerable<NotificationRule> GetNotificationsOfSender(string sender)
        {
            // The sender filter runs in the database; ToList materializes the rows before mapping
            // in memory.
            return db.GetNotifications()
                .Where(n => n.Sender == sender).ToList()
                .Select(EntityToModel);
        }

        public NotificationRule GetNotification(Guid id)
        {
            return EntityToModel(db.GetNotification(id));
        }

        public NotificationRule SetNotification(NotificationRule notification)
        {
            var ret = EntityToModel(db.SetNotification(ModelToEntity(notification, db)));
            Update(notification.Category);
            return ret;
        }

        public NotificationRule DuplicateNotification(Guid id, string i_postfix, string i_postfixNumberTemplate)
        {
            var source = GetNotification(id);
            if (source == null) { return null; }

            // Gathers names in the same category that start with the source name, e.g. "Alarm" and
            // "Alarm copy" for a source named "Alarm"; a null or empty name skips the query.
            var nameLikes = string.IsNullOrEmpty(source.Name)
                ? null
                : db.GetNotifications(source.Category)
                    .Where(n => n.Name != null && n.Name.StartsWith(source.Name))
                    .Select(n => n.Name)
                    .ToArray();

            // A fresh id makes ModelToEntity find no row, so SetNotification inserts a new rule
            // and leaves the source untouched.
            source.NotificationId = Guid.NewGuid();
            source.Name = (source.Name + i_postfix).ToUniqueIn(nameLikes, i_postfixNumberTemplate);

            return SetNotification(source);
        }

        public void DeleteNotification(Guid id)
        {
            // The category is read before deleting, since afterwards the row is gone.
            var category = GetNotification(id)?.Category;
            db.DeleteNotification(id);
            Update(category);
        }


        static NotificationRuleEntity ModelToEntity(NotificationRule model, DbAccessor db)
        {
            if (model == null) { return null; }

            // Reuses the row found for this id, or a new entity for an unknown id; every field
            // except the id is then overwritten from the model.
            var entity = db.GetNotification(model.NotificationId);
            if (entity == null)
            {
                entity = new NotificationRuleEntity();
                entity.NotificationId = model.NotificationId;
            }

            entity.Category = model.Category;
            entity.Name = model.Name;
            entity.Conditions = model.Conditions;
            entity.Sender = model.Sender;
            entity.Destination = model.Destination;
            entity.Priority = model.Priority;
            entity.Subject = model.Subject;
            entity.Language = model.Language;
            entity.Message = model.Message;
            entity.Options = model.Options;

            return entity;
        }

        static NotificationRule EntityToModel(NotificationRuleEntity entity)
        {
            // Null in gives null out, so a missing id yields a null model.
            if (entity == null) { return null; }

            return new NotificationRule()
            {
                NotificationId = entity.NotificationId
                , Category = entity.Category
                , Name = entity.Name
                , Conditions = entity.Conditions
                , Sender = entity.Sender
                , Destination = entity.Destination
                , Priority = entity.Priority
                , Subject = entity.Subject
                , Language = entity.Language
                , Message = entity.Message
                , Options = entity.Options
            };
        }
    }
}
