namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Dashboard.SecurityPolicyPanel
{
  using System.Collections.Generic;
  using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
  using Newtonsoft.Json;

  /// <summary>
  /// Represents the data to be shown in Security Policy Panel.
  /// </summary>
  public class SecurityPolicyPanelData
  {
    /// <summary>
    /// Gets or sets the monitor log.
    /// </summary>
    [JsonProperty(PropertyName = "logs")]
    public IEnumerable<DeviceWithSecurityPolicyStatus> Logs { get; set; }

    /// <summary>
    /// Gets or sets the date range of <see cref="Logs"/>
    /// </summary>
    [JsonProperty(PropertyName = "days")]
    public int Days { get; set; }
  }
}
