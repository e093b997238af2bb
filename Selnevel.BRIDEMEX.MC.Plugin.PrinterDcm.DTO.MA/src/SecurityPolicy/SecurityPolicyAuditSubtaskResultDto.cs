/*
 * Holds one security policy audit subtask result for Newtonsoft.Json, which reads and writes it
 * under the logId, auditLogId and status names.
 */
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy
{
    public class SecurityPolicyAuditSubtaskResultDto
    {
        [JsonProperty(PropertyName = "logId")]
        public Nullable<Guid> LogId { get; set; }

        [JsonProperty(PropertyName = "auditLogId")]
        public Nullable<Guid> AuditLogId { get; set; }

        /// <summary>
        /// Starts as an empty string rather than null, so a fresh instance serializes status as "".
        /// </summary>
        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; } = string.Empty;
    }
}
