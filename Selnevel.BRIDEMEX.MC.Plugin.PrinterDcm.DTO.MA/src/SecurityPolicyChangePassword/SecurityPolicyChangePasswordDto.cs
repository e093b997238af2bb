/*
 * Carries a change-password request: a platform, the current and new passwords under
 * underscore-prefixed keys with empty-string defaults, and a support flag.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicyChangePassword
{
    public class SecurityPolicyChangePasswordDto
    {
        [JsonProperty(PropertyName = "deviceplatform")]
        public DevicePlatform Platform { get; set; }

        [JsonProperty(PropertyName = "_currentpassword")]
        public string _CurrentPassword { get; set; } = string.Empty;

        [JsonProperty(PropertyName = "_newpassword")]
        public string _NewPassword { get; set; } = string.Empty;

        [JsonProperty("issupport")]
        public bool IsSupport { get; set; }
    }
}
