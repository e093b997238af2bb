/*
 * Entity Framework 6 context for the task-control tables, with one DbSet per entity type,
 * including notifications and task-region links.
 */
using System.Data.Entity;
using System.Data.Entity.SqlServer;

namespace Selnevel.BRIDEMEX.MC.TaskControl.DBModel
{
    class TaskControlDbContext : DbContext
    {
        /// <summary>
        /// DbContext treats "DefaultConnection" as a connection string name from configuration, or
        /// as a database name if no such entry exists.
        /// </summary>
        public TaskControlDbContext() : base("DefaultConnection")
        {
            var _ = SqlProviderServices.Instance; // prevents the Linker to remove the reference
        }

        public DbSet<ScheduledTaskEntity> SYS_ScheduledTasks { get; set; }
        public DbSet<TaskTargetNodeEntity> SYS_TaskTargetNodes { get; set; }

        public DbSet<TaskInstanceEntity> SYS_TaskInstances { get; set; }
        public DbSet<SubtaskInstanceEntity> SYS_SubtaskInstances { get; set; }
        public DbSet<DirectSubtaskInstanceEntity> SYS_DirectSubtaskInstances { get; set; }

        public DbSet<AgentNotificationEntity> SYS_AgentNotifications { get; set; }

        public DbSet<ScheduledTasksNRegionsEntity> SYS_ScheduledTasksNRegions { get; set; }
    }
}
