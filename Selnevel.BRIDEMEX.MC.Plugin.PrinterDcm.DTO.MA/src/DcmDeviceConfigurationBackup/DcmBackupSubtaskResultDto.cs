/*
 * Carries a backup subtask's command strings as JSON; with no default, the collection is null
 * until it is set.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DcmDeviceConfigurationBackup
{
    public class DcmBackupSubtaskResultDto
    {
        [JsonProperty(PropertyName = "commands")]
        public ICollection<string> Commands { get; set; }
    }
}
