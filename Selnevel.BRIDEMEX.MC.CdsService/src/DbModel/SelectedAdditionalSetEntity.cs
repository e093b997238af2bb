using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.CdsService.DbModel
{
    /// <summary>
    /// 選択補完セットテーブルEntity
    /// </summary>
    [Table("CDS_SelectedAdditionalSets")]
    public class SelectedAdditionalSetEntity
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
        /// 選択補完セットID
        /// </summary>
        [Key]
        [Column(Order = 1)]
        public long AdditionalSetId { get; set; }

        /// <summary>
        /// Firm情報
        /// </summary>
        [StringLength(128)]
        public string FirmInfo { get; set; }

        /// <summary>
        /// Firmラベル
        /// </summary>
        [StringLength(64)]
        public string FirmLabel { get; set; }
    }
}
