/*
 * Join row in PRN_DAM_LicensesNGroups that links a license file to one device group. The (FileId,
 * GroupId) composite key lets each pair appear only once, and navigations reach both ends.
 */
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.DBModel
{
    [Table("PRN_DAM_LicensesNGroups")]
    public class LicenseNGroupEntity
    {
        [Key]
        [Column(Order = 0)]
        public Guid FileId { get; set; }

        [Key]
        [Column(Order = 1)]
        public Guid GroupId { get; set; }

        [ForeignKey("FileId")]
        public virtual LicenseEntity License { get; set; }

        [ForeignKey("GroupId")]
        public virtual DeviceGroupEntity DeviceGroup { get; set; }
    }
}
