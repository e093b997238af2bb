using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.CdsService.DbModel
{
    /// <summary>
    /// Firmファイルテーブルテーブル
    /// </summary>
    [Table("CDS_FirmFiles")]
    public class FirmFileEntity
    {
        /// <summary>
        /// Firmグループテーブル
        /// </summary>
        [ForeignKey("FirmGroupId")]
        public virtual FirmGroupEntity FirmGroup { get; set; }

        /// <summary>
        /// FirmファイルID
        /// </summary>
        [Key]
        public Guid FirmFileId { get; set; }

        /// <summary>
        /// FirmグループID
        /// </summary>
        [Required]
        public Guid FirmGroupId { get; set; }

        /// <summary>
        /// ファイルパス名
        /// </summary>
        [Required]
        [StringLength(256)]
        public string FilePath { get; set; }

        /// <summary>
        /// ファイルサイズ
        /// </summary>
        [Required]
        public long FileSize { get; set; }

        /// <summary>
        /// ファイル識別符号
        /// </summary>
        [Required]
        public byte[] FileHashCode { get; set; }
    }
}
