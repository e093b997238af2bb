/*
 * Database row for one queued mail. Recipients and attachment folders are stored as comma-joined
 * strings, and Priority holds the MailPriority value as an integer. MinLength(1) rejects an empty
 * Body but lets null pass; only Required rejects null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Manager.Mail.DbModel
{
    [Table("SYS_MailNotifications")]
    public class MailNotificationEntity
    {
        [StringLength(500)]
        public string To { get; set; }
        [StringLength(500)]
        public string Cc { get; set; }
        public string Subject { get; set; }
        [MinLength(1)]
        public string Body { get; set; }
        [Required, StringLength(200)]
        public string Tag { get; set; }
        [Required, StringLength(200)]
        public string Category { get; set; }
        public string AttachmentFolders {get;set;}
        public int Priority { get; set; }

        /// <summary>
        /// Each new instance gets a fresh Guid, so an entity has its key before it is saved.
        /// </summary>
        [Key]
        public Guid Id { get; set; } = Guid.NewGuid();


    }
}
