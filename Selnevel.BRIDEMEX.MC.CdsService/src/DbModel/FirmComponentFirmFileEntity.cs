using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.CdsService.DbModel
{
    /// <summary>
    /// Firmコンポーネントと Firmファイルの関連テーブル
    /// </summary>
    [Table("CDS_FirmComponentFirmFile")]
    public class FirmComponentFirmFileEntity
    {
        [ForeignKey("FirmComponentId")]
        public virtual FirmComponentEntity FirmComponent { get; set; }

        [ForeignKey("FirmFileId")]
        public virtual FirmFileEntity FirmFile { get; set; }

        [Key, Column(Order = 0)]
        public Guid FirmComponentId { get; set; }

        [Key, Column(Order = 1)]
        public Guid FirmFileId { get; set; }

        public long SetId { get; set; }
    }
}
