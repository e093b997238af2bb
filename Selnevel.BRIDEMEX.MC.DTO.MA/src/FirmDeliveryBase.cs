using System;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.DTO.MA
{
    /// <summary>
    /// One firmware delivery to a device. The underscore fields hold the numbers as stored; the
    /// typed properties read and write through them.
    /// </summary>
    public class FirmDeliveryBase
    {
        [JsonProperty(PropertyName = "deliveryId")]
        public long DeliveryId { get; set; }

        [JsonProperty(PropertyName = "serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty(PropertyName = "firmGroupName")]
        public string FirmGroupName { get; set; }

        [JsonProperty(PropertyName = "baseSetId")]
        public long BaseSetId { get; set; }

        [JsonProperty(PropertyName = "firmInfo")]
        public string FirmInfo { get; set; }

        [JsonProperty(PropertyName = "firmLabel")]
        public string FirmLabel { get; set; }

        [JsonProperty(PropertyName = "timeSettingsType")]
        public int _TimeSettingsType { get; set; }

        [JsonProperty(PropertyName = "deliveryTime")]
        public DateTime DeliveryTime { get; set; }

        [JsonProperty(PropertyName = "deliveryDeviceTime")]
        public DateTime? DeliveryDeviceTime { get; set; }

        [JsonProperty(PropertyName = "operatorTypeRsv")]
        public int _OperatorTypeRsv { get; set; }

        [JsonProperty(PropertyName = "operatorTypeCan")]
        public int? _OperatorTypeCan { get; set; }

        [JsonProperty(PropertyName = "status")]
        public int _Status { get; set; }

        [JsonProperty(PropertyName = "resultCode")]
        public int ResultCode { get; set; }

        [JsonIgnore]
        public TimeSettingsType TimeSettingsType
        {
            get => (TimeSettingsType)_TimeSettingsType;
            set => _TimeSettingsType = (int)value;
        }

        [JsonIgnore]
        public OperatorType OperatorTypeRsv
        {
            get => (OperatorType)_OperatorTypeRsv;
            set => _OperatorTypeRsv = (int)value;
        }

        [JsonIgnore]
        public OperatorType? OperatorTypeCan
        {
            get => (OperatorType?)_OperatorTypeCan;
            set => _OperatorTypeCan = (int?)value;
        }

        [JsonIgnore]
        public DeliveryStatus Status
        {
            get => (DeliveryStatus)_Status;
            set => _Status = (int)value;
        }
    }
}
