namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel
{
  using System;
  using System.ComponentModel.DataAnnotations;
  using System.ComponentModel.DataAnnotations.Schema;

  /// <summary>
  /// Represents an analysed dsc monitor.
  /// </summary>
  [Table("PRN_DCM_DscMonitorItems")]
  public class DscMonitorItemsEntity
  {
    /// <summary>
    /// Gets or sets the monitor item identifier.
    /// </summary>
    [Key]
    public Guid MonitorItemsId { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    [Required]
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the devices.
    /// </summary>
    [Required]
    public string Nodes { get; set; }

    /// <summary>
    /// Gets or sets the groups.
    /// </summary>
    [Required]
    public string Groups { get; set; }

    /// <summary>
    /// Gets or sets the number of devices.
    /// </summary>
    [Required]
    public int Count { get; set; }
  }
}
