using System.Data.Entity;
using Selnevel.BRIDEMEX.MC.Node.DBModel;

namespace Selnevel.BRIDEMEX.MC.Node.Storage.DBModel
{
    internal class StorageDbContext : DbContext
    {
        /// <summary>
        /// Connection string is looked up by the name "DefaultConnection" in configuration.
        /// </summary>
        public StorageDbContext() : base("DefaultConnection")
        {
        }

        public DbSet<StorageFileEntity> SYS_StorageFiles { get; set; }
        public DbSet<BackupStorageFileEntity> SYS_BackupStorageFiles { get; set; }
        public DbSet<DeviceResourceEntity> SYS_DeviceResources { get; set; }
    }
}
