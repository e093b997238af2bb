/*
 * Link row in PRN_DCM_DscDataNDevices that pairs a DCM data id with a device id, the two Guids
 * forming one composite key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel
{
    [Table("PRN_DCM_DscDataNDevices")]
    public class DscDataNDeviceEntity
    {
        [Key, Column(Order = 0)]
        public Guid DcmId { get; set; }

        [Key, Column(Order = 1)]
        public Guid DeviceId { get; set; }
    }
}
