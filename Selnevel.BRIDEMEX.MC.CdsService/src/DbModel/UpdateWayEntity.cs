using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.CdsService.DbModel
{
    /// <summary>
    /// ファーム配信詳細教示管理テーブルEntity
    /// </summary>
    [Table("CDS_UpdateWays")]
    public class UpdateWayEntity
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
        /// 配信教示ID
        /// </summary>
        [Key]
        [Column(Order = 1)]
        public int UpdateId { get; set; }
        /// <summary>
        /// 教示値
        /// </summary>
        public int Value { get; set; }
    }
}
