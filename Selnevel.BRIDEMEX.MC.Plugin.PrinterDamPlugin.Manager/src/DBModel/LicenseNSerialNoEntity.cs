/*
 * Row in PRN_DAM_LicensesNSerialNos that ties a license file to one serial number of up to 32
 * characters, with (FileId, SerialNo) as the composite key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.DBModel
{
    [Table("PRN_DAM_LicensesNSerialNos")]
    public class LicenseNSerialNoEntity
    {
        [Key]
        [Column(Order = 0)]
        public Guid FileId { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(32)]
        public string SerialNo { get; set; }
    }
}
