/*
 * Lists the DCM commands to run for a backup, plus a password; both start as empty values, so
 * neither is null on a new instance.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DcmDeviceConfigurationBackup
{
    public class DcmBackupSetting
    {
        [JsonProperty(PropertyName = "dcmCommands")]
        public List<string> DcmCommands { get; set; } = new List<string>();

        [JsonProperty(PropertyName = "_password")]
        public string _Password { get; set; } = string.Empty;
    }
}
