using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.CdsService.DbModel
{
    /// <summary>
    /// ファーム配信Firm管理テーブルEntity
    /// </summary>
    [Table("CDS_FirmDeliveryComponents")]
    public class FirmDeliveryComponentEntity
    {
        /// <summary>
        /// ファーム管理テーブル
        /// </summary>
        [ForeignKey("DeliveryId")]
        public virtual FirmDeliveryBaseEntity FirmDeliveryBase { get; set; }
        /// <summary>
        /// 配信ID
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public long DeliveryId { get; set; }
        /// <summary>
        /// FirmType
        /// </summary>
        [Key]
        [Column(Order = 1)]
        [StringLength(32)]
        public string FirmType { get; set; }
        /// <summary>
        /// SetID
        /// </summary>
        [Key]
        [Column(Order = 2)]
        public long SetId { get; set; }
        /// <summary>
        /// 現在バージョン
        /// </summary>
        [StringLength(64)]
        public string FirmVersionCur { get; set; }
        /// <summary>
        /// 予備バージョン
        /// </summary>
        [StringLength(64)]
        public string FirmVersionRsv { get; set; }
        /// <summary>
        /// 指定バージョン(SetIDから取得したバージョン)
        /// </summary>
        [StringLength(64)]
        public string FirmVersionUpd { get; set; }
        /// <summary>
        /// ダウンロード判定フラグ
        /// </summary>
        public bool IsDownloadTarget { get; set; }
        /// <summary>
        /// Firm有効性チェックフラグ
        /// </summary>
        public bool IsValidFirmComponent { get; set; }
        /// <summary>
        /// 不要ダウンロードフラグ
        /// </summary>
        public bool NoDlFlag { get; set; }
    }
}
