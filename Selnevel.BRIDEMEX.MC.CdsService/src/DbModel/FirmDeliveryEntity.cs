using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.CdsService.DbModel
{
    /// <summary>
    /// ファーム配信テーブル
    /// </summary>
    [Table("CDS_FirmDeliveries")]
    public class FirmDeliveryEntity
    {
        /// <summary>
        /// ファーム配信管理テーブル
        /// </summary>
        [ForeignKey("DeliveryId")]
        public virtual FirmDeliveryBaseEntity FirmDeliveryBase { get; set; }

        /// <summary>
        /// 配信ID
        /// </summary>
        [Key]
        public long DeliveryId { get; set; }

        /// <summary>
        /// 機器製品コード
        /// </summary>
        [StringLength(16)]
        public string DeviceProductCode { get; set; }

        /// <summary>
        /// 処理結果内容
        /// </summary>
        [StringLength(256)]
        public string ResultDetail { get; set; }

        /// <summary>
        /// 配信開始時間
        /// </summary>
        public DateTime? DeliveryStartTime { get; set; }

        /// <summary>
        /// 配信更新開始時間
        /// </summary>
        public DateTime? UpdateStartTime { get; set; }

        /// <summary>
        /// 配信終了時間
        /// </summary>
        public DateTime? DeliveryEndTime { get; set; }

        /// <summary>
        /// 機器配信終了予定時刻
        /// </summary>
        public DateTime? DeliveryEndDeviceTime { get; set; }
    }
}
