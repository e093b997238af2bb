using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.CdsService.DbModel
{
    /// <summary>
    /// Firmグループテーブル
    /// </summary>
    [Table("CDS_FirmGroups")]
    public class FirmGroupEntity
    {
        /// <summary>
        /// FirmグループID
        /// </summary>
        [Key]
        public Guid FirmGroupId { get; set; }

        /// <summary>
        /// Firmグループ名
        /// </summary>
        [Required]
        [StringLength(128)]
        public string FirmGroupName { get; set; }

        /// <summary>
        /// Firmグループバージョン
        /// </summary>
        [Required]
        [StringLength(32)]
        public string FirmGroupVersion { get; set; }

        /// <summary>
        /// ファイルディレクトリ名
        /// </summary>
        [StringLength(256)]
        public string FileDir { get; set; }

        /// <summary>
        /// ファイル存在フラグ
        /// </summary>
        [Required]
        public bool FileExists { get; set; }
    }
}
