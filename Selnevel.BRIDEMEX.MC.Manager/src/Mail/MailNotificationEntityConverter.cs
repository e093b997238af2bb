/*
 * Converts between the stored mail row and the MailNotification model by splitting and joining
 * comma-separated lists and casting Priority between int and MailPriority.
 */
using Selnevel.BRIDEMEX.MC.Manager.Mail.DbModel;
using Selnevel.BRIDEMEX.MC.Manager.Mail.Model;
using System;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Manager.Mail
{
    class MailNotificationEntityConverter
    {

        protected MailNotificationEntityConverter()
        {
        }

        /// <summary>
        /// A null To, Cc or AttachmentFolders throws here; an empty string splits to one empty
        /// entry, and "a@x,b@y" splits to two.
        /// </summary>
        public static MailNotification ToModel(MailNotificationEntity entity)
        {
            return new MailNotification
            {
                Id = entity.Id,
                Body = entity.Body,
                Subject = entity.Subject,
                To = entity.To.Split(','),
                Cc = entity.Cc.Split(','),
                Tag = entity.Tag,
                Category = entity.Category,
                AttachmentFolders = entity.AttachmentFolders.Split(','),
                Priority = (System.Net.Mail.MailPriority)entity.Priority
            };
        }

        /// <summary>
        /// Id is not copied, so the new entity keeps the fresh Guid from its initializer. An empty
        /// collection joins to "", which ToModel later reads back as one empty entry; a null
        /// collection throws.
        /// </summary>
        public static MailNotificationEntity ToDbModel(MailNotification dto)
        {
            return new MailNotificationEntity
            {
                Body = dto.Body,
                Subject = dto.Subject,
                To = String.Join(",", dto.To),
                Cc = String.Join(",", dto.Cc),
                Tag = dto.Tag,
                Category = dto.Category,
                AttachmentFolders = String.Join(",", dto.AttachmentFolders),
                Priority = (int)dto.Priority,

            };
        }
    }
}
