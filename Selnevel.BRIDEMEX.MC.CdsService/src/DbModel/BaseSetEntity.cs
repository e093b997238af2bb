using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.CdsService.DbModel
{
    /// <summary>
    /// ベースセットマスタテーブルEntity
    /// </summary>
    [Table("CDS_BaseSets")]
    public class BaseSetEntity
    {
        /// <summary>
        /// Firmグループテーブル
        /// </summary>
        public virtual FirmGroupEntity FirmGroup { get; set; }

        /// <summary>
        /// BaseSetID
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long BaseSetId { get; set; }

        /// <summary>
        /// FirmグループID
        /// </summary>
        [Required]
        [ForeignKey("FirmGroup")]
        public Guid FirmGroupId { get; set; }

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
        /// 更新プロトコル種別(1:SELNEVEL.NET-CDS、2:UG)
        /// </summary>
        public byte Protocol { get; set; }

        /// <summary>
        /// 更新Firm数
        /// </summary>
        public int UpdateCount { get; set; }

        /// <summary>
        /// データBAND差分一括配信時の更新Firm数
        /// </summary>
        public int UpdateCountDataBand { get; set; }

        /// <summary>
        /// 公開ステータス(0:非表示（FWとして利用不可）、1:更新RULE利用可能（インデックス有効化済み、FWとしては利用不可）、2:表示（FWとして利用可能))
        /// </summary>
        public byte Status { get; set; } = 2;
    }
}
