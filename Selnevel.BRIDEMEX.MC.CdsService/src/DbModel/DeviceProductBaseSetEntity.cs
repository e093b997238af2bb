using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.CdsService.DbModel
{
    /// <summary>
    /// デバイス製品とベースセットの関連テーブル
    /// </summary>
    [Table("CDS_DeviceProductBaseSet")]
    public class DeviceProductBaseSetEntity
    {
        [ForeignKey("BaseSetId")]
        public virtual BaseSetEntity BaseSet { get; set; }

        [Key, Column(Order = 0)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long BaseSetId { get; set; }

        [Key, Column(Order = 1)]
        [StringLength(16)]
        public string DeviceProductCode { get; set; }
    }
}
