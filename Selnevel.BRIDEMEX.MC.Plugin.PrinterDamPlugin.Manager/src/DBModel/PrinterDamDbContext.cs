/*
 * Entity Framework context that exposes the plugin's license, application and uninstalled-license
 * tables, plus the shared SYS_DeviceResources set. Table names come from each entity's Table
 * attribute, not from the DbSet property names.
 */
using System.Data.Entity;

using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.DBModel;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.DBModel
{
    internal class PrinterDamDbContext : DbContext
    {
        public DbSet<ApplicationEntity> PRN_DAM_Application { get; set; }

        public DbSet<LicenseEntity> PRN_DAM_Licenses { get; set; }

        public DbSet<LicenseNSerialNoEntity> PRN_DAM_LicensesNSerialNos { get; set; }

        public DbSet<LicenseNDeviceEntity> PRN_DAM_LicensesNDevices { get; set; }

        public DbSet<LicenseNGroupEntity> PRN_DAM_LicensesNGroups { get; set; }

        public DbSet<UninstalledLicenseEntity> PRN_DAM_UninstalledLicenses { get; set; }

        public DbSet<DeviceResourceEntity> SYS_DeviceResources { get; set; }

        /// <summary>
        /// Passes "DefaultConnection" to DbContext, which resolves it as a connection-string name
        /// or a database name.
        /// </summary>
        public PrinterDamDbContext() : base("DefaultConnection")
        {
        }
    }
}
