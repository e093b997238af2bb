/*
 * Entity Framework context over the DefaultConnection connection string, exposing the SYS_LastData
 * rows.
 */
using System.Data.Entity;

namespace Selnevel.BRIDEMEX.MC.Agent.Task.LastDataStore.DbModel
{
    public class LastDataDbContext : DbContext
    {
        public LastDataDbContext() : base("DefaultConnection")
        {
        }

        public DbSet<LastDataEntity> SYS_LastData { get; set; }
    }
}
