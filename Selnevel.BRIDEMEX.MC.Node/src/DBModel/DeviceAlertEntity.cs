using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Node.DBModel
{
    /// <summary>
    ///     Class that represents a device alert entity
    /// </summary>
    [Table("SYS_DeviceAlerts")]
    public class DeviceAlertEntity
    {
        /// <summary>
        ///     Gets or sets the device identifier.
        /// </summary>
        /// <value>The device identifier.</value>
        [Key]
        [Column(Order = 0)]
        public Guid DeviceId { get; set; }

        /// <summary>
        /// Ties the first key column to its device; the composite key (DeviceId, AlertCode) allows
        /// each alert code only once per device.
        /// </summary>
        [ForeignKey("DeviceId")]
        public virtual DeviceBaseEntity Device { get; set; }

        /// <summary>
        ///     Gets or sets the alert code.
        /// </summary>
        /// <value>The alert code.</value>
        [Key]
        [Column(Order = 1)]
        public int AlertCode { get; set; }
    }
}
