/*
 * Reports whether a password change succeeded, with HookerName giving its identifier.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicyChangePassword
{
    public class SecurityPolicyChangePasswordResultDto
    {
        public const string HookerName = "SecurityPolicyChangePassword";

        [JsonProperty(PropertyName = "result")]
        public bool Result { get; set; }
    }
}
