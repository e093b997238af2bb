namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel
{
  using System;
  using System.ComponentModel.DataAnnotations;
  using System.ComponentModel.DataAnnotations.Schema;
  using Selnevel.BRIDEMEX.MC.DTO.MA;
  using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy;

  /// <summary>
  /// Represents a master entity for dcm monitor.
  /// </summary>
  [Table("PRN_DCM_SecurityPolicyMasters")]
  public class SecurityPolicyMasterEntity
    : SecurityPolicyBase
  {
    /// <summary>
    /// Gets or sets the dcm log identifier.
    /// </summary>
    [Key]
    public Guid MasterId { get; set; }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    [StringLength(200)]
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the time when dcm master were last modified.
    /// </summary>
    [Required]
    public DateTime LastModified { get; set; }
  }
}
