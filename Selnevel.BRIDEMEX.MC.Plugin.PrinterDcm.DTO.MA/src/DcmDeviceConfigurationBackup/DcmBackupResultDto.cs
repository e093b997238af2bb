/*
 * Returns a device configuration backup as JSON: the settings used, the raw backup bytes, the
 * device platform and a timestamp.
 */
using Newtonsoft.Json;
using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DcmDeviceConfigurationBackup
{
    public class DcmBackupResultDto
    {
        public const string HookerName = "DcmDeviceConfigurationBackup";

        [JsonProperty(PropertyName = "dcmBackupSetting")]
        public DcmBackupSetting BackupSetting { get; set; }

        [JsonProperty(PropertyName = "content")]
        public byte[] Content { get; set; }

        [JsonProperty(PropertyName = "deviceplatform")]
        public DevicePlatform Platform { get; set; }

        [JsonProperty(PropertyName = "updateDate")]
        public DateTime UpdateDate { get; set; } = DateTime.UtcNow;
    }
}
