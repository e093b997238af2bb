/*
 * Mail as seen by callers of MailNotificationProvider: recipient and attachment-folder lists are
 * collections here but comma-joined strings in MailNotificationEntity.
 */
using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Manager.Mail.Model
{
    public class MailNotification
    {
        public Guid Id { get; set; }
        public ICollection<string> To { get; set; }
        public ICollection<string> Cc { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string Tag { get; set; }
        public string Category { get; set; }
        public ICollection<string> AttachmentFolders { get; set; }
        public System.Net.Mail.MailPriority Priority { get; set; }
    }
}
