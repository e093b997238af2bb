/*
 * Holds one delivery: its id, the device product code, a result detail and four optional
 * timestamps. The timestamps cover delivery start, update start, delivery end, and delivery end by
 * the device's clock.
 */
using System;

namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// <para>ファーム支給情報</para>
    /// </summary>
    public class FirmDelivery
    {
        /// <summary>引き渡しID</summary>
        public long DeliveryId
        {
            get;
            set;
        }

        /// <summary>量産コード</summary>
        public string DeviceProductCode
        {
            get;
            set;
        }

        /// <summary>結果詳細</summary>
        public string ResultDetail
        {
            get;
            set;
        }

        /// <summary>引き渡し開始日時</summary>
        public DateTime? DeliveryStartTime
        {
            // Each timestamp is nullable, so a stage with no recorded time can stay null.
            get;
            set;
        }

        /// <summary>更新開始日時</summary>
        public DateTime? UpdateStartTime
        {
            get;
            set;
        }

        /// <summary>引き渡し終了日時</summary>
        public DateTime? DeliveryEndTime
        {
            get;
            set;
        }

        /// <summary>引き渡し終了デバイス日時</summary>
        public DateTime? DeliveryEndDeviceTime
        {
            get;
            set;
        }
    }
}
