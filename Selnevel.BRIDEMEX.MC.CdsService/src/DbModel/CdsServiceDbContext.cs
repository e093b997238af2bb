using System.Data.Entity;
using Selnevel.BRIDEMEX.MC.CdsService.DbModel;

namespace Selnevel.BRIDEMEX.MC.CdsService.DbModel
{
    /// <summary>
    /// One context covers every CDS table, including the delivery, base-set, firm-file and
    /// device-product tables, all through the connection named DefaultConnection.
    /// </summary>
    public class CdsServiceDbContext : DbContext
    {
        /// <summary>
        /// The connection string is looked up by the name DefaultConnection in the configuration
        /// file; if no entry has that name, Entity Framework treats the name as a database name
        /// under its default connection factory.
        /// </summary>
        public CdsServiceDbContext() : base("DefaultConnection")
        {
            // EntityFramework.SqlServer プロバイダーへの参照を保持する
            var _ = System.Data.Entity.SqlServer.SqlProviderServices.Instance;
        }

        /// <summary>
        /// 補完セットマスタテーブル
        /// </summary>
        public DbSet<AdditionalSetEntity> CDS_AdditionalSets { get; set; }

        /// <summary>
        /// ベースセットマスタテーブル
        /// </summary>
        public DbSet<BaseSetEntity> CDS_BaseSets { get; set; }

        /// <summary>
        /// 互換情報テーブル
        /// </summary>
        public DbSet<CompatibilityInfoEntity> CDS_CompatibilityInfos { get; set; }

        /// <summary>
        /// 現行Firmコンポーネントテーブル
        /// </summary>
        public DbSet<CurrentFirmComponentEntity> CDS_CurrentFirmComponents { get; set; }

        /// <summary>
        /// Firm検索情報テーブル
        /// </summary>
        public DbSet<FirmFamilyKindEntity> CDS_FirmFamilyKinds { get; set; }

        /// <summary>
        /// 機器製品マスタテーブル
        /// </summary>
        public DbSet<DeviceProductEntity> CDS_DeviceProducts { get; set; }

        /// <summary>
        /// Firmコンポーネントテーブル
        /// </summary>
        public DbSet<FirmComponentEntity> CDS_FirmComponents { get; set; }

        /// <summary>
        /// Firmファイルテーブル
        /// </summary>
        public DbSet<FirmFileEntity> CDS_FirmFiles { get; set; }

        /// <summary>
        /// Firmグループテーブル
        /// </summary>
        public DbSet<FirmGroupEntity> CDS_FirmGroups { get; set; }

        /// <summary>
        /// 比較対象Firm種類リストテーブル
        /// </summary>
        public DbSet<ComparisonFirmTypeOptionEntity> CDS_ComparisonFirmTypeOptions { get; set; }


        /// <summary>
        /// ルールファイルテーブル
        /// </summary>
        public DbSet<RuleFileEntity> CDS_RuleFiles { get; set; }

        /// <summary>
        /// 更新RULEテーブル
        /// </summary>
        public DbSet<UpdateRuleEntity> CDS_UpdateRules { get; set; }

        /// <summary>
        /// ファーム配信Firm管理テーブル
        /// </summary>
        public DbSet<FirmDeliveryComponentEntity> CDS_FirmDeliveryComponents { get; set; }

        /// <summary>
        /// ファーム配信テーブル
        /// </summary>
        public DbSet<FirmDeliveryEntity> CDS_FirmDeliveries { get; set; }

        /// <summary>
        /// ファーム配信管理テーブル
        /// </summary>
        public DbSet<FirmDeliveryBaseEntity> CDS_FirmDeliveryBases { get; set; }

        /// <summary>
        /// 選択補完セットテーブル
        /// </summary>
        public DbSet<SelectedAdditionalSetEntity> CDS_SelectedAdditionalSets { get; set; }

        /// <summary>
        /// ファーム配信詳細教示管理テーブル
        /// </summary>
        public DbSet<UpdateWayEntity> CDS_UpdateWays { get; set; }

        /// <summary>
        /// Firm配信対象管理テーブル
        /// </summary>
        public DbSet<DeviceProductBaseSetEntity> CDS_DeviceProductBaseSet { get; set; }

        /// <summary>
        /// Firmコンポーネント・Firmファイル関連テーブル
        /// </summary>
        public DbSet<FirmComponentFirmFileEntity> CDS_FirmComponentFirmFile { get; set; }
    }
}
