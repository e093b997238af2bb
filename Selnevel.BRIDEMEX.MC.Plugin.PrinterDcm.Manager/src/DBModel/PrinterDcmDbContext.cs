namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel
{
  using System.Data.Entity;
  using System.Data.Entity.SqlServer;
  using Selnevel.BRIDEMEX.MC.Node.DBModel;

  /// <summary>
  /// <para>DB Context class for printer dcm</para>
  /// </summary>
  internal class PrinterDcmDbContext : DbContext
  {
    /// <summary>
    /// <para>Default constructor for <see cref="PrinterDcmDbContext"/></para>
    /// </summary>
    public PrinterDcmDbContext()
      : base("DefaultConnection")
    {
      // Reading the provider's static instance forces a compile-time reference to
      // EntityFramework.SqlServer, so the build copies that assembly to the output and Entity
      // Framework can load its SQL Server provider at run time. Removing this line, even though
      // the variable is unused, can leave the provider assembly out of deployments. The context
      // itself connects through the connection string named DefaultConnection, and both the
      // plugin's own tables and the shared device and group tables are mapped here so queries can
      // join them within one context.
      var ensureDLLIsCopied = SqlProviderServices.Instance;
    }

    /// <summary>
    /// Gets or sets the dcm audit log data
    /// </summary>
    public DbSet<SecurityPolicyAuditLogEntity> DCM_SecurityPolicyAuditLogs { get; set; }

    /// <summary>
    /// Gets or sets the dcm log data
    /// </summary>
    public DbSet<SecurityPolicyLogEntity> DCM_SecurityPolicyLogs { get; set; }

    /// <summary>
    /// Gets or sets the dcm master data
    /// </summary>
    public DbSet<SecurityPolicyMasterEntity> DCM_SecurityPolicyMasters { get; set; }

    /// <summary>
    /// Gets or sets the dcm data
    /// </summary>
    public DbSet<DcmDataEntity> DCM_DcmData { get; set; }

    /// <summary>
    /// Gets or sets the dsc data
    /// </summary>
    public DbSet<DscDataEntity> DCM_DscData { get; set; }

    /// <summary>
    /// Gets or sets the dsc device data
    /// </summary>
    public DbSet<DscDataNDeviceEntity> DCM_DscDataNDevices { get; set; }

    /// <summary>
    /// Gets or sets the dsc group data
    /// </summary>
    public DbSet<DscDataNGroupEntity> DCM_DscDataNGroups { get; set; }

    /// <summary>
    /// Gets or sets the dsc monitor data.
    /// </summary>
    public DbSet<DscMonitorLogEntity> DCM_DscMonitorLogs { get; set; }

    /// <summary>
    /// Gets or sets the device data.
    /// </summary>
    public DbSet<DeviceBaseEntity> SYS_Devices { get; set; }

    /// <summary>
    /// Gets or sets the device group data.
    /// </summary>
    public DbSet<DeviceGroupEntity> SYS_DeviceGroups { get; set; }

    /// <summary>
    /// Gets or sets the device resource data.
    /// </summary>
    public DbSet<DeviceResourceEntity> SYS_DeviceResources { get; set; }

    /// <summary>
    /// Gets or sets the group device data.
    /// </summary>
    public DbSet<GroupsNDevicesEntity> SYS_GroupsNDevices { get; set; }

    /// <summary>
    /// Gets or sets the certificate data.
    /// </summary>
    public DbSet<CertificateEntity> DCM_Certificates { get; set; }

    /// <summary>
    /// Gets or sets the certificate-device relationship data.
    /// </summary>
    public DbSet<CertNDeviceEntity> DCM_CertsNDevices { get; set; }

    /// <summary>
    /// Gets or sets the cert-device relationship data.
    /// </summary>
    public DbSet<KeyNDeviceEntity> DCM_KeysNDevices { get; set; }

    /// <summary>
    /// Gets or sets the cert-group relationship data.
    /// </summary>
    public DbSet<KeyNGroupEntity> DCM_KeysNGroups { get; set; }

    /// <summary>
    /// Gets or sets the dsc monitor item.
    /// </summary>
    public DbSet<DscMonitorItemsEntity> DCM_DscMonitorItems { get; set; }
  }
}
