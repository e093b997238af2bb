namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel
{
  using System;
  using System.ComponentModel.DataAnnotations;
  using System.ComponentModel.DataAnnotations.Schema;
  using Selnevel.BRIDEMEX.MC.Node.DBModel;
  using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy;

  /// <summary>
  /// Represents a log entity for dcm monitor.
  /// </summary>
  [Table("PRN_DCM_SecurityPolicyLogs")]
  public class SecurityPolicyLogEntity
    : SecurityPolicyBase
  {
    /// <summary>
    /// Gets or sets the log identifier.
    /// </summary>
    [Key]
    public Guid LogId { get; set; }

    /// <summary>
    /// Gets or sets the device.
    /// </summary>
    public Guid DeviceId { get; set; }

    /// <summary>
    /// Gets or sets the device.
    /// </summary>
    [ForeignKey("DeviceId")]
    public virtual DeviceBaseEntity Device { get; set; }

    /// <summary>
    /// Gets or sets the time when dcm monitor on all the device were requested.
    /// </summary>
    [Required]
    public DateTime LoggedFrom { get; set; }

    /// <summary>
    /// Gets or sets the time when dcm monitor on a device was requested.
    /// </summary>
    [Required]
    public DateTime LoggedUntil { get; set; }

    /// <summary>
    /// Gets or sets the number of how many times the policy were changed.
    /// </summary>
    [Required]
    public long ChangedCount { get; set; }
  }
}
