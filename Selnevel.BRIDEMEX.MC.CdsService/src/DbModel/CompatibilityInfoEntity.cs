using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.CdsService.DbModel
{
    /// <summary>
    /// 互換情報テーブルEntity
    /// </summary>
    [Table("CDS_CompatibilityInfos")]
    public class CompatibilityInfoEntity
    {
        /// <summary>
        /// ベースセットマスタ
        /// </summary>
        [ForeignKey("BaseSetId")]
        public virtual BaseSetEntity BaseSet { get; set; }
        /// <summary>
        /// BaseSetID
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public long BaseSetId { get; set; }

        /// <summary>
        /// 互換情報ID
        /// </summary>
        [Key]
        [Column(Order = 1)]
        public int Id { get; set; }
        /// <summary>
        /// PDLドライバ削除有無フラグ
        /// </summary>
        public int Value { get; set; }
    }
}
