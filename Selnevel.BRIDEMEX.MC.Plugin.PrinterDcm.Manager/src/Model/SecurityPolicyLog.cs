using System;

using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model
{
    /// <summary>
    /// class SecurityPolicyLog
    /// </summary>
    public class SecurityPolicyLog : SecurityPolicyBase
    {
        /// <summary>
        /// Gets or sets the log identifier.
        /// </summary>
        public Guid LogId { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Gets or sets the device identifier.
        /// </summary>
        public Guid DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the date time log start collecting.
        /// </summary>
        public DateTime LoggedFrom { get; set; }

        /// <summary>
        /// Gets or sets the date time log completely collected.
        /// </summary>
        public DateTime LoggedUntil { get; set; }

        /// <summary>
        /// Gets or sets the number of target device.
        /// </summary>positive number
        public long ChangedCount { get; set; }
    }
}
