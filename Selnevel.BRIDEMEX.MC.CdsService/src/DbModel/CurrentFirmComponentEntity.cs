using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.CdsService.DbModel
{
    /// <summary>
    /// デバイスの現在のFirmコンポーネントテーブル
    /// </summary>
    [Table("CDS_CurrentFirmComponents")]
    public class CurrentFirmComponentEntity
    {
        [Key, Column(Order = 0)]
        [StringLength(16)]
        public string SerialNumber { get; set; }

        [Key, Column(Order = 1)]
        [StringLength(32)]
        public string FirmType { get; set; }

        [StringLength(64)]
        public string FirmName { get; set; }

        [StringLength(64)]
        public string FirmVersion { get; set; }
    }
}
