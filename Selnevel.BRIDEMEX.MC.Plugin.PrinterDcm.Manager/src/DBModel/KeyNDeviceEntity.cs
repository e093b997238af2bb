/*
 * Link row in PRN_DCM_KeysNDevices that pairs a certificate id string with a device; the pair is
 * the composite key, so each combination appears once.
 */
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel
{
    [Table("PRN_DCM_KeysNDevices")]
    public class KeyNDeviceEntity
    {
        [Key, Column(Order = 0)]
        public string CertId { get; set; }

        /// <summary>
        /// Loaded through DeviceId, the second key column.
        /// </summary>
        [ForeignKey("DeviceId")]
        public virtual DeviceBaseEntity Device { get; set; }

        [Key, Column(Order = 1)]
        public Guid DeviceId { get; set; }
    }
}
