using System;

using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model
{
    /// <summary>
    /// class SecurityPolicyAuditLog
    /// </summary>
    public class SecurityPolicyAuditLog : SecurityPolicyBase
    {
        /// <summary>
        /// Gets or sets the audit log identifier.
        /// </summary>
        public Guid AuditLogId { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Gets or sets the log identifier.
        /// </summary>
        public Guid LogId { get; set; }

        /// <summary>
        /// Gets or sets the date time the log collected.
        /// </summary>
        public DateTime LoggedAt { get; set; }

        /// <summary>
        /// Gets or sets the number of target devices.
        /// </summary>positive number
        public long ChangedCount { get; set; }

        /// <summary>
        /// Gets or sets the security policy log status.
        /// </summary>
        public SecurityPolicyAuditLogStatus Status { get; set; }

    }
}
