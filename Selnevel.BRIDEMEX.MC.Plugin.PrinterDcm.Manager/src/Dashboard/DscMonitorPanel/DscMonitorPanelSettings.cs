namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Dashboard.DscMonitorPanel
{
  using System;
  using Newtonsoft.Json;

  /// <summary>
  /// Represents a configuration for the dsc monitor panel.
  /// </summary>
  public class DscMonitorPanelSettings
  {
    /// <summary>
    /// Gets or sets the device group to focus.
    /// </summary>
    [JsonProperty(PropertyName = "deviceGroupId")]
    public Guid DeviceGroupId { get; set; }

    /// <summary>
    /// Gets or sets the range of the log to be shown.
    /// </summary>
    [JsonProperty(PropertyName = "days")]
    public int Days { get; set; } = 15;

    /// <summary>
    /// Gets or sets a value indicating the time to be shown will be in utc or not.
    /// </summary>
    [JsonProperty(PropertyName = "utc")]
    public string Utc { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the alert will be shown just above the logs.
    /// </summary>
    [JsonProperty(PropertyName = "isHalf")]
    public bool IsHalf { get; set; } = true;
  }
}
