namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel
{
  using Selnevel.BRIDEMEX.MC.Node.DBModel;

  /// <summary>
  /// Joined entity of log, audit log and device entity.
  /// </summary>
  public class DeviceSpLogAuditLogJoinedEntity
  {
    /// <summary>
    /// Gets or sets the log
    /// </summary>
    public SecurityPolicyLogEntity SpLog { get; set; }

    /// <summary>
    /// Gets or sets the device info.
    /// </summary>
    public DeviceBaseEntity Device { get; set; }

    /// <summary>
    /// Gets or sets the status.
    /// </summary>
    [Selnevel.BRIDEMEX.MC.Commons.DbUtils.FilterConverter(typeof(Model.DeviceWithSecurityPolicyStatus.DeviceSecurityPolicyStatus), "ToAuditLogStatus")]
    public int Status { get; set; }
  }

  /// <summary>
  /// Joined entity of log and audit log.
  /// </summary>
  public class SpLogJoinAuditLogJoinedEntity
  {
    /// <summary>
    /// Gets or sets the log
    /// </summary>
    public SecurityPolicyLogEntity SpLog { get; set; }

    /// <summary>
    /// Gets or sets the status.
    /// </summary>
    public int Status { get; set; }
  }
}
