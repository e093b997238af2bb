/*
 * JSON form of one firm update log entry. It carries device identity and network details, the
 * delivery and firm type, versions before and after, set id, status, end time, serial number and
 * result code. It parallels FirmUpdateLogEntity but differs in three fields: DeliveryId is a
 * string, DeliveryTime is non-nullable, and Status is a typed DeliveryStatus. Converting between
 * the two therefore has to handle exactly those fields. StringEnumConverter writes Status as the
 * member name rather than its number.
 */
using System;
using System.Net;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Selnevel.BRIDEMEX.MC.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    public class FirmUpdateLog
    {
        [JsonProperty(PropertyName = "deviceName")]
        public string DeviceName { get; set; }
        [JsonProperty(PropertyName = "deviceId")]
        public Guid DeviceId { get; set; }
        [JsonProperty(PropertyName = "manufacturer")]
        public string Manufacturer { get; set; }
        [JsonProperty(PropertyName = "productName")]
        public string ProductName { get; set; }
        /// <summary>
        /// IPAddressConverter determines the JSON text for this address in both directions.
        /// </summary>
        [JsonConverter(typeof(IPAddressConverter))]
        [JsonProperty(PropertyName = "ipv4Address")]
        public IPAddress IPv4Address { get; set; }
        [JsonProperty(PropertyName = "macAddress")]
        public string MacAddress { get; set; }
        /// <summary>
        /// Held as a string here, while FirmUpdateLogEntity holds the same id as a long.
        /// </summary>
        [JsonProperty(PropertyName = "deliveryId")]
        public string DeliveryId { get; set; }
        [JsonProperty(PropertyName = "firmType")]
        public string FirmType { get; set; }
        [JsonProperty(PropertyName = "firmVersionCur")]
        public string FirmVersionCur { get; set; }
        [JsonProperty(PropertyName = "firmVersionUpd")]
        public string FirmVersionUpd { get; set; }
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
