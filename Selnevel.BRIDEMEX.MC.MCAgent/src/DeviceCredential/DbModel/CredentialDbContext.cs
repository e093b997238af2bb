/*
 * Entity Framework context on the DefaultConnection connection string, exposing only the
 * device-credential table.
 */
using System.Data.Entity;

namespace Selnevel.BRIDEMEX.MC.MCAgent.DeviceCredential.DbModel
{
    class CredentialDbContext : DbContext
    {
        public CredentialDbContext() : base("DefaultConnection")
        {
        }

        public DbSet<CredentialEntity> SYS_DeviceCredentials { get; set; }
    }
}
