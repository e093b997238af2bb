/*
 * Holds the address book names a backup subtask reports, under the JSON key addressBookNames.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA
{
    public class AbmBackupSubtaskResultDto
    {
        [JsonProperty(PropertyName = "addressBookNames")]
        public ICollection<string> AddressBookNames { get; set; }
    }
}
