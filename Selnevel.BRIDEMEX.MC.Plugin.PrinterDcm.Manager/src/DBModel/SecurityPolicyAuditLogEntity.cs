namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel
{
  using System;
  using System.ComponentModel.DataAnnotations;
  using System.ComponentModel.DataAnnotations.Schema;
  using Selnevel.BRIDEMEX.MC.DTO.MA;
  using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy;

  /// <summary>
  /// Represents an audit log entity for dcm monitor.
  /// </summary>
  [Table("PRN_DCM_SecurityPolicyAuditLogs")]
  public class SecurityPolicyAuditLogEntity
    : SecurityPolicyBase
  {
    /// <summary>
    /// Gets or sets the audit log identifier.
    /// </summary>
    [Key]
    public Guid AuditLogId { get; set; }

    /// <summary>
    /// Gets or sets the log identifier.
    /// </summary>
    public Guid LogId { get; set; }

    /// <summary>
    /// Gets or sets the log.
    /// </summary>
    [ForeignKey("LogId")]
    public virtual SecurityPolicyLogEntity Log { get; set; }

    /// <summary>
    /// Gets or sets the time when the log were requested.
    /// </summary>
    [Required]
    public DateTime LoggedAt { get; set; }

    /// <summary>
    /// Gets or sets the number of how many times the policy were changed.
    /// </summary>
    [Required]
    public long ChangedCount { get; set; }

    /// <summary>
    /// Gets or sets the status.
    /// </summary>
    [Required]
    public int Status { get; set; }
  }
}
