/*
 * Stores one received status of a device: when it arrived, its status, severity and training
 * levels, and an alerts payload kept as a JSON string tagged with its class name. SetAlerts and
 * GetAlerts work as a pair, and reading succeeds only when GetAlerts asks for the type name that
 * SetAlerts stored. ToErrorLevel folds severity and training into a single error level.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Selnevel.BRIDEMEX.MC.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    public class DeviceStatus
    {
        [JsonProperty("statusId")]
        public Guid StatusId { get; set; } = Guid.NewGuid();

        /// <summary>
        /// For internal deserialization
        /// </summary>
        internal DeviceStatus() { }

        public DeviceStatus(Guid i_deviceId, DateTime i_rxDate)
        {
            DeviceId = i_deviceId;
            ReceivedDate =  i_rxDate;
        }

        /// <summary>
        /// Deep copy by JSON round trip, stored as a new status row, so it gets its own StatusId.
        /// </summary>
        public DeviceStatus Copy()
        {
            // The JSON round trip builds a separate object from the serialized properties. The
            // fresh StatusId set next keeps the copy's id from clashing with the original's.
            var copy = JsonConvert.DeserializeObject<DeviceStatus>(JsonConvert.SerializeObject(this));
            copy.StatusId = Guid.NewGuid();
            return copy;
        }

        [JsonProperty("deviceId")]
        public Guid DeviceId { get; internal set; }

        [JsonConverter(typeof(IsoDateTimeConverter))]
        [JsonProperty("receivedDate")]
        public DateTime ReceivedDate { get; internal set; }

        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("status")]
        public DevStatus Status { get; set; } = DevStatus.Noresponse;

        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("severity")]
        public DeviceStatusDTO.SeverityLevel Severity { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("training")]
        public DeviceStatusDTO.TrainingLevel Training { get; set; }

        [JsonProperty("sameAsPrev")]
        // True iff this status is equal to the previous status.
        public bool SameAsPrev { get; set; }

        [JsonProperty("isLast")]
        // True iff this is the last status of the device.
        public bool IsLast { get; set; }

        [JsonProperty("alertsClass")]
        public string AlertsClass { get; set; }

        /// <summary>
        /// JSON string
        /// </summary>
        [JsonProperty("alerts")]
        public string DeviceAlerts { get; set; }
        /// <summary>
        /// The tag is the short name of the generic type argument, not the runtime type of the
        /// argument, and GetAlerts checks it later.
        /// </summary>
        public void SetAlerts<T>(T i_alerts) where T : IDeviceAlerts
        {
            AlertsClass =  typeof(T).Name;
            DeviceAlerts = JsonConvert.SerializeObject(i_alerts);
        }

        public T GetAlerts<T>() where T : class, IDeviceAlerts
        {
            // No tag means no alerts were set, so the method returns null instead of failing.
            if (string.IsNullOrEmpty(AlertsClass))
                return null;
            // Only short type names are compared. For example, setting with type X and reading
            // with type Y throws InvalidCastException even if both types have the same fields.
            if (typeof(T).Name != AlertsClass)
                throw new InvalidCastException();
            return JsonConvert.DeserializeObject<T>(DeviceAlerts ?? "");
        }
        /// <summary>
        /// Checks run in priority order: unknown training beats any severity, then Critical, then
        /// Error. For example, Critical with Unknown training gives Unknown.
        /// </summary>
        public static DeviceStatusDTO.ErrorLevel ToErrorLevel(DeviceStatusDTO.SeverityLevel severityLevel, DeviceStatusDTO.TrainingLevel training)
        {
            if (training == DeviceStatusDTO.TrainingLevel.Unknown)
            {
                return DeviceStatusDTO.ErrorLevel.Unknown;
            }
            else if (severityLevel == DeviceStatusDTO.SeverityLevel.Critical)
            {
                return DeviceStatusDTO.ErrorLevel.Critical;
            }
            else if (severityLevel == DeviceStatusDTO.SeverityLevel.Error)
            {
                return DeviceStatusDTO.ErrorLevel.Error;
            }
            else if ( severityLevel == DeviceStatusDTO.SeverityLevel.None && 
                      training == DeviceStatusDTO.TrainingLevel.None)
            {
                return DeviceStatusDTO.ErrorLevel.None;
            }
            return DeviceStatusDTO.ErrorLevel.Warning;
        }
    }
}
