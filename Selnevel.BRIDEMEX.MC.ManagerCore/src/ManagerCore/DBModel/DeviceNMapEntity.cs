/*
 * Maps the SYS_DeviceNMaps table. Each row places a device at an X, Y point on a map and links to
 * its device and map entities.
 */
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.DBModel
{
    [Table("SYS_DeviceNMaps")]
    internal class DeviceNMapEntity
    {
        /// <summary>
        /// The device id alone is the key, so a device can have at most one map placement row.
        /// </summary>
        [Key]
        public Guid DeviceId { get; set; }

        [Required]
        public Guid MapId { get; set; }

        [Required]
        public int X { get; set; }

        [Required]
        public int Y { get; set; }

        [ForeignKey("DeviceId ")]
        public virtual DeviceBaseEntity Device { get; set; }

        [ForeignKey("MapId")]
        public virtual MapEntity Map { get; set; }
    }
}
