/*
 * Entity Framework 6 context for the node database, opened through the "DefaultConnection"
 * connection string name. It exposes one set per SYS_ table, each property named after its table.
 * OnModelCreating then sets up two many-to-many relations by join table: device groups to devices,
 * and default credentials to agents.
 */
using System.Data.Entity;
using System.Data.Entity.SqlServer;

namespace Selnevel.BRIDEMEX.MC.Node.DBModel
{
	internal class NodeDbContext : DbContext
	{
		public NodeDbContext() : base("DefaultConnection")
		{
			// Reading SqlProviderServices.Instance gives this assembly a direct reference to the
			// SQL Server provider; the local variable is not used after this.
			SqlProviderServices instance = SqlProviderServices.Instance;
		}

		public DbSet<DeviceBaseEntity> SYS_Devices { get; set; }
		public DbSet<DeviceGroupEntity> SYS_DeviceGroups { get; set; }
		public DbSet<DeviceStatusEntity> SYS_DeviceStatuses { get; set; }
		public DbSet<DeviceCredentialEntity> SYS_DeviceCredentials { get; set; }
		public DbSet<DeviceDefaultCredentialsEntity> SYS_DeviceDefaultCredentials { get; set; }
		public DbSet<DeviceResourceEntity> SYS_DeviceResources { get; set; }
		public DbSet<DeviceAlertEntity> SYS_DeviceAlerts { get; set; }

		public DbSet<AgentEntity> SYS_Agents { get; set; }
		public DbSet<DiscoverySettingsEntity> SYS_DiscoverySettings { get; set; }
		public DbSet<AuditEntity> SYS_Audits { get; set; }

		public DbSet<DeviceCounterEntity> SYS_DeviceCounters { get; set; }
		public DbSet<DeviceCounterExtraEntity> SYS_DeviceCounterExtras { get; set; }
		public DbSet<DeviceDailyCounterEntity> SYS_DeviceDailyCounters { get; set; }

		public DbSet<DeviceYieldEntity> SYS_DeviceYields { get; set; }
		public DbSet<DeviceDailyYieldEntity> SYS_DeviceDailyYields { get; set; }

		public DbSet<DeviceStatusLineEntity> SYS_DeviceStatusLines { get; set; }
		public DbSet<DeviceDailyStatusSummaryEntity> SYS_DeviceDailyStatusSummaries { get; set; }

		public DbSet<RegionEntity> SYS_Regions { get; set; }
		public DbSet<UsersNRegionsEntity> SYS_UsersNRegions { get; set; }
		public DbSet<GroupsNRegionsEntity> SYS_DeviceGroupsNRegions { get; set; }

		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			// GroupId is the group side and DeviceId the device side; SYS_GroupsNDevices is the
			// same table GroupsNDevicesEntity maps, so its column names must stay in step with
			// this mapping.
			modelBuilder.Entity<DeviceGroupEntity>()
				.HasMany(g => g.Devices)
				.WithMany(d => d.Groups)
				.Map(ur => 
				{
					ur.MapLeftKey("GroupId");
					ur.MapRightKey("DeviceId");
					ur.ToTable("SYS_GroupsNDevices");
				});

			// CredentialId is the default-credential side and AgentId the agent side of
			// SYS_DeviceDefaultCredentialsNAgents.
			modelBuilder.Entity<DeviceDefaultCredentialsEntity>()
				.HasMany(c => c.Agents)
				.WithMany(a => a.Credentials)
				.Map(ca =>
				{
					ca.MapLeftKey("CredentialId");
					ca.MapRightKey("AgentId");
					ca.ToTable("SYS_DeviceDefaultCredentialsNAgents");
				});
		}
	}
}
