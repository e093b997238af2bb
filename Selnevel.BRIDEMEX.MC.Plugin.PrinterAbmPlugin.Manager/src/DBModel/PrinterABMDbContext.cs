/*
 * Entity Framework context on the connection named DefaultConnection, exposing the ABM address,
 * group, book, set and assignment tables together with the system device table.
 */
using System.Data.Entity;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.DBModel
{
    /// <summary>
    /// Represents the database context for Printer ABM
    /// </summary>
    public class PrinterAbmDbContext : DbContext
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public PrinterAbmDbContext()
          : base("DefaultConnection")
        {
            // With lazy loading off, navigation properties such as AddressBookEntity.Groups stay
            // unloaded unless a query includes or loads them explicitly.
            Configuration.LazyLoadingEnabled = false;

        }

        public DbSet<AddressEntity> Addresses { get; set; }
        public DbSet<AddressGroupEntity> Groups { get; set; }
        public DbSet<AddressGroupAddressEntity> AddressGroupAddresses { get; set; }
        public DbSet<AddressBookEntity> AddressBooks { get; set; }
        public DbSet<AddressBookAddressEntity> AddressBookAddresses { get; set; }
        public DbSet<DeviceAddressBookSetEntity> DeviceAddressBooks { get; set; }
        public DbSet<AddressBookSetBookEntity> AddressBookSetBooks { get; set; }
        public DbSet<AddressBookSetEntity> AddressBookSets { get; set; }
        public DbSet<DeviceGroupAddressBookSetEntity> DeviceGroupAddressBookSets { get; set; }

        /// <summary>
        /// Maps the device entity from the Node model into this context, so ABM queries can reach
        /// device rows through the same context.
        /// </summary>
        public DbSet<Selnevel.BRIDEMEX.MC.Node.DBModel.DeviceBaseEntity> SYS_Devices { get; set; }
    }
}
