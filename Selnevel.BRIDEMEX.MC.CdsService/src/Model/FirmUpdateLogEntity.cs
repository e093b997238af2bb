/*
 * Counterpart of FirmUpdateLog without JSON attributes. DeliveryId is a long, Status is a plain
 * int, and DeliveryTime is nullable, so an entry without an end time is null here but has no null
 * form in FirmUpdateLog.
 */
using System;
using System.Net;
namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    public class FirmUpdateLogEntity
    {
        public string DeviceName { get; set; }
        public Guid DeviceId { get; set; }
        public string ProductName { get; set; }
        public string Manufacturer { get; set; }
        /// <summary>
        /// Held as an IPAddress object rather than text; FirmUpdateLog turns it into JSON through
        /// IPAddressConverter.
        /// </summary>
        public IPAddress IPv4Address { get; set; }
        public string MacAddress { get; set; }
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
