using System.Data.Entity;

namespace Selnevel.BRIDEMEX.MC.Account.DBModel
{
    /// <summary>
    /// Database context of the account module
    /// </summary>
    internal class AccountDbContext : DbContext
    {
        public AccountDbContext() : base("DefaultConnection") => _ = System.Data.Entity.SqlServer.SqlProviderServices.Instance;

        /// <summary>Users</summary>
        public DbSet<UserEntity> SYS_Users { get; set; }
        /// <summary>Roles</summary>
        public DbSet<RoleEntity> SYS_Roles { get; set; }
        /// <summary>User preferences</summary>
        public DbSet<UserPreferenceEntity> SYS_UserPreferences { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // users and roles are joined by SYS_UsersInRoles (UserId, RoleName)
            modelBuilder.Entity<UserEntity>()
                .HasMany(u => u.Roles)
                .WithMany(r => r.Users)
                .Map(m => m.ToTable("SYS_UsersInRoles").MapLeftKey("UserId").MapRightKey("RoleName"));
            modelBuilder.Entity<UserEntity>()
                .HasMany(u => u.Profiles)
                .WithRequired()
                .HasForeignKey(p => p.UserId);
        }
    }
}
