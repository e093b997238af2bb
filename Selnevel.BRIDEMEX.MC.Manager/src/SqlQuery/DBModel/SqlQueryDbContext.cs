using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.SqlServer;

namespace Selnevel.BRIDEMEX.MC.Manager.SqlQuery.DBModel
{
    class SqlQueryDbContext : DbContext
    {
        public SqlQueryDbContext()
            : base("DefaultConnection")
        {
            // Cause that the assembly:System.Data.Entity.SqlServer will be included in the mc build
            var devnull = SqlProviderServices.Instance;
        }

        public DbSet<SqlQueryEntity> SYS_SqlQueries { get; set; }
    }
}
