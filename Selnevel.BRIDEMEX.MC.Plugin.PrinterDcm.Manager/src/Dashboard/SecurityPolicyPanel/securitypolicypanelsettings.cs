namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Dashboard.SecurityPolicyPanel
{
  using System;
  using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
  using Newtonsoft.Json;

  /// <summary>
  /// Represents a configuration for the security policy panel.
  /// </summary>
  public class SecurityPolicyPanelSettings
  {
    /// <summary>
    /// Gets or sets the device group to focus (optional).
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
