/*
 * Join row in PRN_DAM_LicensesNDevices that links a license file to one device. The (FileId,
 * DeviceId) composite key lets each pair appear only once, and navigations reach both ends.
 */
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.DBModel
{
    [Table("PRN_DAM_LicensesNDevices")]
    public class LicenseNDeviceEntity
    {
        [Key]
        [Column(Order = 0)]
        public Guid FileId { get; set; }

        [Key]
        [Column(Order = 1)]
        public Guid DeviceId { get; set; }
        [ForeignKey("FileId")]
        public virtual LicenseEntity License { get; set; }
        [ForeignKey("DeviceId")]
        public virtual DeviceBaseEntity Device { get; set; }
    }
}
