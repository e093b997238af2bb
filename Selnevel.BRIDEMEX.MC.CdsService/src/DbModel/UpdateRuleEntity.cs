using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.CdsService.DbModel
{
    /// <summary>
    /// 更新RULEテーブルEntity
    /// </summary>
    [Table("CDS_UpdateRules")]
    public class UpdateRuleEntity
    {
        /// <summary>
        /// ベースセットマスタ
        /// </summary>
        [ForeignKey("BaseSetId")]
        public virtual BaseSetEntity BaseSet { get; set; }

        /// <summary>
        /// 更新RULEID
        /// </summary>
        [Key]
        public Guid RuleId { get; set; }

        /// <summary>
        /// BaseSetID
        /// </summary>
        public long BaseSetId { get; set; }

        /// <summary>
        /// Firmグループバージョン
        /// </summary>
        [StringLength(32)]
        public string FirmGroupVersion { get; set; }
    }
}
