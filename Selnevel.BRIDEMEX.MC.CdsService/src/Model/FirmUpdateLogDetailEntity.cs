/*
 * Counterpart of FirmUpdateLogDetail without JSON attributes. DeliveryId is a long, Status is a
 * raw int instead of DeliveryStatus, and DeliveryTime is nullable.
 */
using System;

namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    public class FirmUpdateLogDetailEntity
    {
        public Guid DeviceId { get; set; }
        /// <summary>
        /// A long here; FirmUpdateLogDetail carries the same id as a string.
        /// </summary>
        public long DeliveryId { get; set; }
        public string FirmType { get; set; }
        public string FirmVersionCur { get; set; }
        public string FirmVersionUpd { get; set; }
        public long SetId { get; set; }
        /// <summary>
        ///  引き渡し状態
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 引き渡し終了日時
        /// </summary>
        public DateTime? DeliveryTime { get; set; }
        /// <summary>
        /// 本体シリアル番号
        /// </summary>
        public string SerialNumber { get; set; }
        /// <summary>
        /// 結果コード
        /// </summary>
        public int ResultCode { get; set; }

    }
}
