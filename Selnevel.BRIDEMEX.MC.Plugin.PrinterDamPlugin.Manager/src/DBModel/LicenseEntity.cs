/*
 * Entity Framework row for a license file in PRN_DAM_Licenses, keyed by FileId. The serial
 * numbers, devices and groups it applies to live in three child tables that link back through the
 * same FileId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.DBModel
{
    [Table("PRN_DAM_Licenses")]
    public class LicenseEntity
    {
        [Key]
        public Guid FileId { get; set; }

        /// <summary>
        /// Starts at 1 for a newly built entity unless the caller sets another value.
        /// </summary>
        [Required]
        public int FileVersion { get; set; } = 1;

        [ForeignKey("FileId")]
        public virtual ICollection<LicenseNSerialNoEntity> SerialNos { get; set; }

        [ForeignKey("FileId")]
        public virtual ICollection<LicenseNDeviceEntity> DeviceIds { get; set; }

        [ForeignKey("FileId")]
        public virtual ICollection<LicenseNGroupEntity> GroupIds { get; set; }

        /// <summary>
        /// Category and Type are stored as plain integers, while the License model exposes them as
        /// LicenseCategory and LicenseType enums.
        /// </summary>
        [Required]
        public int Category { get; set; }

        [Required]
        public int Type { get; set; }

        [Required]
        public Guid ApplicationId { get; set; }

        [StringLength(32)]
        public string FunctionId { get; set; }

        /// <summary>
        /// Held as one string of at most 2000 characters, whereas License exposes Functions as a
        /// collection of strings.
        /// </summary>
        [StringLength(2000)]
        public string Functions { get; set; }

        public int? ValidatedPeriod { get; set; }

        public DateTime? ContractStartDate { get; set; }

        public DateTime? ContractEndDate { get; set; }

        public DateTime? ContractUpdateDate { get; set; }

        [Required]
        public bool Active { get; set; }

        public DateTime LastModified { get; set; }
    }
}
