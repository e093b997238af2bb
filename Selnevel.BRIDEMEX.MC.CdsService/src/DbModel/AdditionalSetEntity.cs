using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.CdsService.DbModel
{
    /// <summary>
    /// 補完セットマスタテーブルEntity
    /// </summary>
    [Table("CDS_AdditionalSets")]
    public class AdditionalSetEntity
    {
        /// <summary>
        /// ベースセットマスタ
        /// </summary>
        [ForeignKey("BaseSetId")]
        public virtual BaseSetEntity BaseSet { get; set; }

        /// <summary>
        /// 補完セットID
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long AdditionalSetId { get; set; }

        /// <summary>
        /// BaseSetID
        /// </summary>
        public long BaseSetId { get; set; }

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

        /// <summary>
        /// 更新Firm数
        /// </summary>
        public int UpdateCount { get; set; }

    }
}
