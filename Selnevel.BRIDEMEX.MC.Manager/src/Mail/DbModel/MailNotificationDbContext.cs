/*
 * Entity Framework context exposing queued mail notifications, using the connection string named
 * DefaultConnection.
 */
using Selnevel.BRIDEMEX.MC.Manager.Mail.DbModel;
using System.Data.Entity;

namespace Selnevel.BRIDEMEX.MC.Manager.Mail.DbModel
{
    class MailNotificationDbContext : DbContext
    {
        public MailNotificationDbContext() : base("DefaultConnection")
        {
        }

        public DbSet<MailNotificationEntity> SYS_MailNotifications { get; set; }
    }
}
