using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.CdsService.DbModel
{
    /// <summary>
    /// ファーム配信管理テーブルEntity
    /// </summary>
    [Table("CDS_FirmDeliveryBases")]
    public class FirmDeliveryBaseEntity
    {
        /// <summary>
        /// 配信ID
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long DeliveryId { get; set; }

        /// <summary>
        /// 機器SN
        /// </summary>
        [StringLength(16)]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Firmグループ名
        /// </summary>
        [StringLength(128)]
        public string FirmGroupName { get; set; }

        /// <summary>
        /// BaseSetID
        /// </summary>
        public long BaseSetId { get; set; }

        /// <summary>
        /// Firm情報
        /// </summary>
        [StringLength(128)]
        public string FirmInfo { get; set; }

        /// <summary>
        /// Firmラベル
        /// </summary>
        [StringLength(64)]
        public string FirmLabel { get; set; }

        /// <summary>
        /// 配信時刻設定種別
        /// </summary>
        public int TimeSettingsType { get; set; }

        /// <summary>
        /// 外出先配信時間
        /// </summary>
        public DateTime DeliveryTime { get; set; }

        /// <summary>
        /// 機器配信時刻
        /// </summary>
        public DateTime? DeliveryDeviceTime { get; set; }

        /// <summary>
        /// 予備Enumerate操作種別
        /// </summary>
        public int OperatorTypeRsv { get; set; }

        /// <summary>
        /// SELNEVEL.NET_CDS操作種別
        /// </summary>
        public int? OperatorTypeCan { get; set; }

        /// <summary>
        /// 配信状態
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 処理結果
        /// </summary>
        public int ResultCode { get; set; }
    }
}
