/*
 * Reports a security policy audit: revise and mail-notification settings, a platform, a password,
 * an optional desired count, and three policies, a master plus Log and To. SecurityPolicyLogDto
 * adds a change count and a log time to the base policy fields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy
{
    public class SecurityPolicyLogDto : SecurityPolicyBase
    {
        [JsonProperty(PropertyName = "changedCount")]
        public long ChangedCount { get; set; }

        /// <summary>
        /// Has no JsonProperty attribute, so its key comes from the serializer's default naming.
        /// </summary>
        public DateTime LoggedAt { get; set; }
    }

    public class SecurityPolicyAuditResultDto
    {
        [JsonProperty(PropertyName = "needrevise")]
        public bool NeedRevise { get; set; }

        [JsonProperty(PropertyName = "enableMailNotification")]
        public bool EnableMailNotification { get; set; }

        [JsonProperty(PropertyName = "notificationSettings")]
        public string NotificationSettings { get; set; }

        [JsonProperty(PropertyName = "deviceplatform")]
        public DevicePlatform Platform { get; set; }

        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; } = string.Empty;

        /// <summary>
        /// Nullable, so a missing count stays null instead of becoming zero.
        /// </summary>
        [JsonProperty(PropertyName = "desiredcount")]
        public long? DesiredCount { get; set; }

        [JsonProperty(PropertyName = "log")]
        public SecurityPolicyLogDto Log { get; set; }

        [JsonProperty(PropertyName = "master")]
        public SecurityPolicyBase Master { get; set; }

        [JsonProperty(PropertyName = "to")]
        public SecurityPolicyLogDto To { get; set; }

        /// <summary>
        /// Bound to the key stauts, and readers must use that exact spelling.
        /// </summary>
        [JsonProperty(PropertyName = "stauts")]
        public SecurityPolicyAuditLogStatus Status { get; set; }
    }
}
