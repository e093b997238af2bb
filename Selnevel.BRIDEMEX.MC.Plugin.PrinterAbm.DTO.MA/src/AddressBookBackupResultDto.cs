/*
 * Returns a backup's outcome: the content bytes, the names of the books included, and a DataFrom
 * value for the source.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA
{
    public class AddressBookBackupResultDto
    {
        public const string HookerName = "AbmAddressBookBackup";

        /// <summary>
        /// Newtonsoft writes this byte array as one base64 string.
        /// </summary>
        [JsonProperty(PropertyName = "content")]
        public byte[] Content { get; set; }

        [JsonProperty("addressBookNames")]
        public ICollection<string> AddressBookNames { get; set; }

        [JsonProperty("source")]
        public DataFrom Source { get; set; }
    }
}
