/*
 * Carries the master security policy for an audit under the key master.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy
{
    public class SecurityPolicyAuditRequestDto
    {
        [JsonProperty(PropertyName = "master")]
        public SecurityPolicyBase Master { get; set; }
    }
}
