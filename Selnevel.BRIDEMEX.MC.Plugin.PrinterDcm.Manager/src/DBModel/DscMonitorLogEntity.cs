namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel
{
  using System;
  using System.ComponentModel.DataAnnotations;
  using System.ComponentModel.DataAnnotations.Schema;
  using Selnevel.BRIDEMEX.MC.Node.DBModel;

  /// <summary>
  /// Represents a log entity for dsc monitor.
  /// </summary>
  [Table("PRN_DCM_DscMonitorLogs")]
  public class DscMonitorLogEntity
  {
    /// <summary>
    /// Gets or sets the log identifier.
    /// </summary>
    [Key]
    public Guid LogId { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Gets or sets the device.
    /// </summary>
    [ForeignKey("DeviceId")]
    public virtual DeviceBaseEntity Device { get; set; }

    /// <summary>
    /// Gets or sets the device identifier.
    /// </summary>
    [Required]
    public Guid DeviceId { get; set; }

    /// <summary>
    /// Gets or sets the device spec identifier.
    /// </summary>
    [Required]
    public string DeviceSpecId { get; set; }

    /// <summary>
    /// Gets or sets the time when the log were requested.
    /// </summary>
    [Required]
    public DateTime LoggedAt { get; set; }

    /// <summary>
    /// Gets or sets the status.
    /// </summary>
    [Required]
    [Selnevel.BRIDEMEX.MC.Commons.DbUtils.FilterConverter(typeof(Model.DeviceWithSecurityPolicyStatus.DeviceSecurityPolicyStatus), "ToDscMonitorLogStatus")]
    public int Status { get; set; }

    /// <summary>
    /// Gets or sets the dcm identifier.
    /// </summary>
    [Required]
    public Guid DcmId { get; set; }

    /// <summary>
    /// Gets or sets the name of the dsc file currently applied.
    /// </summary>
    [Required]
    public string Filename { get; set; }

    /// <summary>
    /// Gets or sets the diffs.
    /// </summary>
    [Required]
    public string Diffs { get; set; }

    /// <summary>
    /// Gets or sets the number of diffs.
    /// </summary>
    [Required]
    public int NumOfDiffs { get; set; }

    /// <summary>
    /// Gets or sets the last-modified date.
    /// </summary>
    [Required]
    public DateTime LastModified { get; set; }
  }
}
