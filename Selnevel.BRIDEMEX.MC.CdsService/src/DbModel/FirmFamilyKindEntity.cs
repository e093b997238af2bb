using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.CdsService.DbModel
{
    /// <summary>
    /// Firm検索情報テーブルEntity
    /// </summary>
    [Table("CDS_FirmFamilyKinds")]
    public class FirmFamilyKindEntity
    {

        /// <summary>
        /// BaseSetID
        /// </summary>
        [Key]
        [ForeignKey("BaseSet")]
        public long BaseSetId { get; set; }


        /// <summary>
        /// Firmバージョン
        /// </summary>
        [Required]
        [StringLength(32)]
        public string FirmVersion { get; set; }

        /// <summary>
        /// Firm検索情報
        /// </summary>
        [StringLength(32)]
        public string FamilyAttribute { get; set; }

        /// <summary>
        /// ベースセットマスタ
        /// </summary>
        public virtual BaseSetEntity BaseSet { get; set; }
    }
}
