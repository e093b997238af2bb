using System.Data.Entity;

namespace Selnevel.BRIDEMEX.MC.LocalConfig.DBModel
{
	/// <summary>
	/// ローカル設定 DBコンテキスト
	/// </summary>
	internal class LocalConfigDbContext : DbContext
	{
		/// <summary>
		/// 構造体初期化
		/// </summary>
		public LocalConfigDbContext() : base("DefaultConnection") => _ = System.Data.Entity.SqlServer.SqlProviderServices.Instance;

		/// <summary>ローカル設定スキーマ</summary>
		public DbSet<LocalConfigEntity> SYS_LocalConfigs { get; set; }
		/// <summary>テンポラリストレージスキーマ</summary>
		public DbSet<TempStorageEntity> SYS_TempStorage { get; set; }
	}
}
