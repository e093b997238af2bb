/*
 * Entity Framework context for notification rules over the DefaultConnection connection string.
 */
using System.Data.Entity;

namespace Selnevel.BRIDEMEX.MC.Manager.Notice.DbModel
{
    class NotificationRuleDbContext: DbContext
    {
        public NotificationRuleDbContext() : base("DefaultConnection")
        {
            // Reading SqlProviderServices.Instance creates a compile-time reference to the
            // EntityFramework.SqlServer provider assembly.
            var p = System.Data.Entity.SqlServer.SqlProviderServices.Instance;
        }

        public DbSet<NotificationRuleEntity> SYS_Notifications { get; set; }
    }
}
