namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel
{
  using System.ComponentModel.DataAnnotations;
  using System.ComponentModel.DataAnnotations.Schema;

  /// <summary>
  /// Represents a single device's dsc/dcm status.
  /// </summary>
  [Table("PRN_DCM_DscData")]
  public class DscDataEntity : DcmDataEntityCommon
  {
    /// <summary>
    /// Gets or sets the platform information.
    /// </summary>
    public string Platform { get; set; }

    /// <summary>
    /// Gets or sets the device spec identifier.
    /// </summary>
    [Required]
    public string DeviceSpecId { get; set; } = "00000000-0000-0000-0000-000000000000-0000";

    /// <summary>
    /// Gets or sets a value indicating whether device is dsc or not.
    /// </summary>
    [Required]
    public bool Dsc { get; set; } = true;

    /// <summary>
    /// Gets or sets the link level.
    /// </summary>
    [Required]
    public int LinkLevel { get; set; }
  }

  /// <summary>
  /// Represents a single device's dsc/dcm status.
  /// </summary>
  [Table("PRN_DCM_DcmData")]
  public class DcmDataEntity : DcmDataEntityCommon
  {
  }
}
