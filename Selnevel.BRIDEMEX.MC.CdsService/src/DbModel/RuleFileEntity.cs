using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.CdsService.DbModel
{
    /// <summary>
    /// ルールファイルテーブルEntity
    /// </summary>
    [Table("CDS_RuleFiles")]
    public class RuleFileEntity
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
        public long BaseSetId { get; set; }

        /// <summary>
        /// フォーマットバージョン
        /// </summary>
        [StringLength(64)]
        public string FormatVersion { get; set; }

        /// <summary>
        /// 一括切替フラグ
        /// </summary>
        public int? AllUpdate { get; set; }

        /// <summary>
        /// ルールファイル生成日時
        /// </summary>
        public DateTime ExportTime { get; set; }
    }
}
