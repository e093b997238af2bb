/*
 * JSON form of a per-device firm update detail. It has the same fields as FirmUpdateLog minus the
 * device name, manufacturer, product name, IPv4 address and MAC address. Status is written as the
 * DeliveryStatus member name by StringEnumConverter.
 */
using System;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    public class FirmUpdateLogDetail
    {
        [JsonProperty(PropertyName = "deviceId")]
        public Guid DeviceId { get; set; }
        /// <summary>
        /// A string here, while FirmUpdateLogDetailEntity keeps the same id as a long.
        /// </summary>
        [JsonProperty(PropertyName = "deliveryId")]
        public string DeliveryId { get; set; }
        [JsonProperty(PropertyName = "firmType")]
        public string FirmType { get; set; }
        [JsonProperty(PropertyName = "firmVersionCur")]
        public string FirmVersionCur { get; set; }
        [JsonProperty(PropertyName = "firmVersionUpd")]
        public string FirmVersionUpd { get; set; }
        /// <summary>
        /// Unlike DeliveryId, SetId is a long in both this shape and its entity counterpart.
        /// </summary>
        [JsonProperty(PropertyName = "setId")]
        public long SetId { get; set; }

        /// <summary>
        ///  引き渡し状態
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(PropertyName = "status")]
        public DeliveryStatus Status { get; set; }
        /// <summary>
        /// 引き渡し終了日時
        /// </summary>
        [JsonProperty(PropertyName = "deliveryTime")]
        public DateTime DeliveryTime { get; set; }
        /// <summary>
        /// 本体シリアル番号
        /// </summary>
        [JsonProperty(PropertyName = "serialNumber")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// 結果コード
        /// </summary>
        [JsonProperty(PropertyName = "resultCode")]
        public int ResultCode { get; set; }
    }
}
