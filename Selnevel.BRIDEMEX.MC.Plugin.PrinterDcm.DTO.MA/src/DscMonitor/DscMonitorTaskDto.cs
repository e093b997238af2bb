/*
 * Configures a DSC monitor task in JSON: which DCMs to check, a revise flag, whether to use linked
 * devices, mail notification settings and named boolean options.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DscMonitor
{
    public class DscMonitorTaskDto
    {
        public const string OWNERCLASS = "DscMonitor";

        [JsonProperty(PropertyName = "needRevise")]
        public bool NeedRevise { get; set; }

        [JsonProperty(PropertyName = "useLinkedDevices")]
        public bool UseLinkedDevices { get; set; }

        [JsonProperty(PropertyName = "dcmIds")]
        public IEnumerable<System.Guid> DcmIds { get; set; }

        [JsonProperty(PropertyName = "enableMailNotification")]
        public bool EnableMailNotification { get; set; }

        [JsonProperty(PropertyName = "notificationSettings")]
        public string NotificationSettings { get; set; }

        [JsonProperty(PropertyName = "options")]
        public IDictionary<string, bool> Options { get; set; }
    }
}
