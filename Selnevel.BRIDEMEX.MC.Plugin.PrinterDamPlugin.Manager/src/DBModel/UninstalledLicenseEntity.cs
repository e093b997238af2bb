/*
 * Entity Framework row in PRN_DAM_UninstalledLicenses for a license received for a device, keyed
 * by LicenseId. It stores the license content together with the application id, version, name and
 * type as strings.
 */
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.DBModel
{
    [Table("PRN_DAM_UninstalledLicenses")]
    public class UninstalledLicenseEntity
    {
        [Key]
        public Guid LicenseId { get; set; }

        /// <summary>
        /// These string columns start as empty strings rather than null; Type has no such default.
        /// </summary>
        [Required]
        [StringLength(2000)]
        public string LicenseContent { get; set; } = string.Empty;

        [Required]
        public Guid DeviceId { get; set; }
        [ForeignKey("DeviceId")]
        public virtual DeviceBaseEntity Device { get; set; }

        /// <summary>
        /// Stored as text of up to 50 characters here, unlike the Guid ApplicationId on the other
        /// entities.
        /// </summary>
        [Required]
        [StringLength(50)]
        public string ApplicationId { get; set; } = string.Empty;

        [Required]
        [StringLength(256)]
        public string ApplicationVersion { get; set; } = string.Empty;

        [Required]
        [StringLength(128)]
        public string ApplicationName { get; set; } = string.Empty;

        [Required]
        [StringLength(50)]
        public string Type { get; set; }       

        [Required]
        public DateTime ReceivedDate { get; set; }

        public int? ValidatedPeriod { get; set; }

        [Required]
        public int LicenseType { get; set; }
    }
}
