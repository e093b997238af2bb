/*
 * Entity Framework row for one application version in table PRN_DAM_Applications, with a composite
 * key of application id and version string.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.DBModel
{
    [Table("PRN_DAM_Applications")]
    public class ApplicationEntity
    {
        /// <summary>
        /// Column Order 0 and 1 set the key order of the composite key, so one ApplicationId may
        /// have several rows that differ only in Version.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [Required]
        public Guid ApplicationId { get; set; }

        [Key]
        [Column(Order = 1)]
        [Required]
        [StringLength(250)]
        public string Version { get; set; }

        [Required]
        [StringLength(250)]
        public string Name { get; set; }

        [Required]
        [StringLength(50)]
        public string Type { get; set; }

        [Required]
        [StringLength(256)]
        public string FileName { get; set; }

        [StringLength(250)]
        public string Vendor { get; set; }

        public DateTime LastModified { get; set; }
    }
}
