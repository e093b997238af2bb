using System;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.Commons.IPUtils;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
    /// <summary>
    /// Pairs one agent and device type with a settings object; the new() constraint lets callers
    /// create a default Settings instance when none is given.
    /// </summary>
    public class DiscoverySettings<T> where T : class, new()
    {
        public Guid AgentId { get; set; }
        public string DeviceType { get; set; }
        public T Settings { get; set; }
    }

    /// <summary>
    ///     Class DeviceYieldRunout.
    /// </summary>
    public class DeviceYieldRunout
    {
        /// <summary>
        ///     Gets or sets the name of the device.
        /// </summary>
        /// <value>The name of the device.</value>
        [JsonProperty(PropertyName = "deviceName")]
        public string DeviceName { get; set; }

        /// <summary>
        ///     Gets or sets the serial number.
        /// </summary>
        /// <value>The serial number.</value>
        [JsonProperty(PropertyName = "serialNumber")]
        public string SerialNumber { get; internal set; }

        /// <summary>
        ///     Gets or sets the name of the product.
        /// </summary>
        /// <value>The name of the product.</value>
        [JsonProperty(PropertyName = "productName")]
        public string ProductName { get; set; }

        /// <summary>
        ///     Gets or sets the manufacturer.
        /// </summary>
        /// <value>The manufacturer.</value>
        [JsonProperty(PropertyName = "manufacturer")]
        public string Manufacturer { get; internal set; }

        /// <summary>
        ///     Gets or sets the device identifier.
        /// </summary>
        /// <value>The device identifier.</value>
        [JsonProperty(PropertyName = "deviceId")]
        public Guid DeviceId { get; set; } = Guid.Empty;

        /// <summary>
        ///     Gets or sets the permille.
        /// </summary>
        /// <value>The permille.</value>
        [JsonProperty(PropertyName = "permille")]
        public int PerMille { get; set; }

        /// <summary>
        ///     Gets or sets the runout.
        /// </summary>
        /// <value>The runout.</value>
        [JsonProperty(PropertyName = "runout")]
        public DateTime Runout { get; set; }
    }

    /// <summary>
    /// UI view of a stored device status, serialized with enum names as strings and the received
    /// date in ISO form.
    /// </summary>
    public class DeviceUIStatus
    {
        [JsonProperty(PropertyName = "statusId")]
        public Guid StatusId { get; internal set; }

        [JsonProperty(PropertyName = "deviceId")]
        public Guid DeviceId { get; internal set; }

        [JsonProperty(PropertyName = "receivedDate")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.IsoDateTimeConverter))]
        public DateTime ReceivedDate { get; internal set; }

        [JsonProperty(PropertyName = "status")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Selnevel.BRIDEMEX.MC.DTO.MA.DevStatus Status { get; set; } = Selnevel.BRIDEMEX.MC.DTO.MA.DevStatus.Up;

        [JsonProperty(PropertyName = "severity")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public DTO.MA.DeviceStatusDTO.SeverityLevel Severity { get; set; }

        [JsonProperty(PropertyName = "training")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public DTO.MA.DeviceStatusDTO.TrainingLevel Training { get; set; }

        [JsonProperty(PropertyName = "alerts")]
        public object Alerts { get; set; }

        /// <summary>
        /// Parameterless constructor so Json.NET can create the object during deserialization.
        /// </summary>
        public DeviceUIStatus()
        {
        }

        /// <summary>
        /// Copies the stored status fields and builds Alerts in its UI shape, so clients never see
        /// the raw alert model.
        /// </summary>
        public DeviceUIStatus(DeviceStatus i_status)
        {
            this.StatusId = i_status.StatusId;
            this.DeviceId = i_status.DeviceId;
            this.ReceivedDate = i_status.ReceivedDate;
            this.Status = i_status.Status;
            this.Severity = i_status.Severity;
            this.Training = i_status.Training;
            // Alerts is typed object because its shape is whatever NodeProvider returns for the
            // UI.
            this.Alerts = NodeProvider.ConvertDeviceAlertsToUiModel(i_status);
        }
    }
}
