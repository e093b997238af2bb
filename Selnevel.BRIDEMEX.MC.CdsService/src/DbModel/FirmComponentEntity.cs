using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.CdsService.DbModel
{
    /// <summary>
    /// Firmコンポーネントテーブルテーブル
    /// </summary>
    [Table("CDS_FirmComponents")]
    public class FirmComponentEntity
    {
        /// <summary>
        /// FirmコンポーネントID
        /// </summary>
        [Key]
        public Guid FirmComponentId { get; set; }

        /// <summary>
        /// SetID
        /// </summary>
        /// <remarks>
        /// SetIDが0のデータは不要ダウンロードのデータ
        /// </remarks>
        public long SetId { get; set; }

        /// <summary>
        /// Firm種類
        /// </summary>
        [StringLength(32)]
        public string FirmType { get; set; }

        /// <summary>
        /// Firmバージョン
        /// </summary>
        [StringLength(64)]
        public string FirmVersion { get; set; }

        /// <summary>
        /// NODLフラグ
        /// </summary>
        public bool NoDlFlag { get; set; }
    }
}
