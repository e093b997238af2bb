/*
 * Link row in PRN_DCM_KeysNGroups that pairs a certificate id string with a group Guid, the two
 * columns forming one composite key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel
{
    [Table("PRN_DCM_KeysNGroups")]
    public class KeyNGroupEntity
    {
        [Key, Column(Order = 0)]
        public string CertId { get; set; }

        [Key, Column(Order = 1)]
        public Guid GroupId { get; set; }
    }
}
