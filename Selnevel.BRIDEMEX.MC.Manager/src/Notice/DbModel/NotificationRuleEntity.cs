/*
 * Database row for one notification rule in SYS_NotificationRules, whatever name the context's
 * DbSet uses. Length and MinLength limits are checked by Entity Framework validation on save;
 * MinLength(1) rejects empty strings but lets null pass, and only Category is Required.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Manager.Notice.DbModel
{
    [Table("SYS_NotificationRules")]
    class NotificationRuleEntity
    {
        /// <summary>
        /// No initializer, so the key stays Guid.Empty unless the caller sets it.
        /// </summary>
        [Key]
        public Guid NotificationId { get; set; }
        [Required, StringLength(100)]
        public string Category { get; set; }
        [StringLength(100)]
        public string Name { get; set; }
        [MinLength(1)]
        public string Conditions { get; set; }
        [MinLength(1), StringLength(50)]
        public string Sender { get; set; }
        public string Destination { get; set; }
        public System.Net.Mail.MailPriority Priority { get; set; }

        [StringLength(10)]
        public string Language { get; set; }
        [StringLength(300)]
        public string Subject { get; set; }
        public string Message { get; set; }
        public string Options { get; set; }
    }
}
