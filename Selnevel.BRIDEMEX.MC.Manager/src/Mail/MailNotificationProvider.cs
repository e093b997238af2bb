/*
 * Model-level access to the mail queue: each call converts through MailNotificationEntityConverter
 * and delegates to a DbAccessor created in the constructor and handed to ProviderDisposable.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.Mail.DbModel;
using Selnevel.BRIDEMEX.MC.Manager.Mail.Model;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Manager.Mail
{
    public class MailNotificationProvider : ProviderDisposable
    {
        private readonly DbAccessor db;

        public MailNotificationProvider() : base(new DbAccessor())
        {
            // Keeps a typed reference to the accessor held by the base class.
            db = DbAccessor as DbAccessor;
        }

        public IEnumerable<MailNotification> GetMailNotifications()
        {
            // A method group cannot become an expression tree, so this binds to LINQ to Objects:
            // rows are loaded and converted in memory, lazily when enumerated, before the provider
            // is disposed.
            return db.GetMailNotifications().Select(MailNotificationEntityConverter.ToModel);
        }

        public MailNotification GetMailNotification()
        {
            var rt = db.GetMailNotification();
            if (rt == null) return null;

            return MailNotificationEntityConverter.ToModel(rt);
        }

        public MailNotification DeQueue()
        {
            var rt = db.DeQueue();
            if (rt == null) return null;

            return MailNotificationEntityConverter.ToModel(rt);
        }

        public MailNotification AddMailNotification(MailNotification mailNotification)
        {
            // Sorts the recipient and folder lists with the default string comparer and replaces
            // the caller's collections with the sorted lists; null collections throw.
            mailNotification.To = mailNotification.To.OrderBy(to => to).ToList();
            mailNotification.Cc = mailNotification.Cc.OrderBy(cc => cc).ToList();
            mailNotification.AttachmentFolders = mailNotification.AttachmentFolders.OrderBy(attachmentfolders => attachmentfolders).ToList();

            // The entity passed here carries a freshly generated Id, not the one on the input
            // model.
            var rt = db.AddMailNotification(MailNotificationEntityConverter.ToDbModel(mailNotification));

            return MailNotificationEntityConverter.ToModel(rt);
        }

        public void DeleteMailNotification(Guid id)
        {
            db.DeleteMailNotification(id);
        }

        public void DeleteMailNotifications(IEnumerable<MailNotification> notifications)
        {
            // Only the Ids are used; the other fields of each notification are ignored.
            db.DeleteMailNotifications(notifications.Select(n => n.Id));
        }
    }
}
