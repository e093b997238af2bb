using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.CdsService.DbModel
{
    /// <summary>
    /// 比較Firm種別オプションテーブル
    /// </summary>
    [Table("CDS_ComparisonFirmTypeOptions")]
    public class ComparisonFirmTypeOptionEntity
    {
        [Key, Column(Order = 0)]
        [StringLength(16)]
        public string DeviceProductCode { get; set; }

        [Key, Column(Order = 1)]
        [StringLength(32)]
        public string FirmType { get; set; }

        [Key, Column(Order = 2)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int FirmTypeKind { get; set; }
    }
}
