/*
 * Entity Framework context for the webhook configuration table, using the connection string named
 * "DefaultConnection".
 */
using System.Data.Entity;

namespace Selnevel.BRIDEMEX.MC.Manager.WebHook.DbModel
{
	internal class WebHookConfigDbContext : DbContext
	{
		public WebHookConfigDbContext() : base("DefaultConnection") { }

		public DbSet<WebHookConfigEntity> SYS_WebHookConfigs { get; set; }
	}
}
