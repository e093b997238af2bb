/*
 * Entity Framework 6 context opened from the connection string named DefaultConnection, exposing
 * the map, device-on-map and device tables.
 */
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using System.Data.Entity;
using System.Data.Entity.SqlServer;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.DBModel
{
    internal class ManagerDbContext: DbContext
    {
        public ManagerDbContext()
            :base("DefaultConnection")
        {
            var sqlProvider = SqlProviderServices.Instance;
        }

        public DbSet<MapEntity> SYS_Maps { get; set; }
        public DbSet<DeviceNMapEntity> SYS_DeviceNMaps { get; set; }

        public DbSet<DeviceBaseEntity> SYS_Devices { get; set; }
    }
}
