namespace Selnevel.BRIDEMEX.MC.Dashboard.DBModel
{
    using System.Data.Entity;

    /// <summary>
    /// Class DashboardDbContext.
    /// Implements the <see cref="DbContext" />
    /// </summary>
    /// <seealso cref="DbContext" />
    internal class DashboardDbContext : DbContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DashboardDbContext"/> class.
        /// </summary>
        public DashboardDbContext()
            : base("DefaultConnection")
        {
        }

        /// <summary>
        /// Gets or sets the SYS Dashboards.
        /// </summary>
        /// <value>The SYS Dashboards.</value>
        public DbSet<PanelEntity> SYS_Dashboards { get; set; }

        /// <summary>
        /// Gets or sets the SYS User Dashboards.
        /// </summary>
        /// <value>The SYS User Dashboards.</value>
        public DbSet<UserPanelEntity> SYS_UserDashboards { get; set; }
    }
}
