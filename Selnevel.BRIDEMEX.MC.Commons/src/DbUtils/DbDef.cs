/*
 * Data shape of one database definition: its name, the definitions it depends on, and versioned
 * create and migrate SQL.
 */
namespace Selnevel.BRIDEMEX.MC.Commons.DbUtils {

	internal class DbDef {

		public string Name;

		public string[] Depends;

		public DbDefVersion[] Versions;

		public class DbDefVersion {

			public int Version;

			public string[] Creates;

			public string[] Migrates;
		}
	}
}
