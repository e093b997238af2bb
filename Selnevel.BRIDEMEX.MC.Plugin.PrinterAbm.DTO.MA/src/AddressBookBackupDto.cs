/*
 * Describes a backup request: the set types to back up, a password, the platform as its enum name,
 * and a status-check flag.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA
{
    public class AddressBookBackupDto
    {
        [JsonProperty("addressBookNames")]
        public SetType[] AddressBookNames { get; set; }

        /// <summary>
        /// Stays empty rather than null when the JSON has no _password key.
        /// </summary>
        [JsonProperty(PropertyName = "_password")]
        public string _Password { get; set; } = string.Empty;

        [JsonProperty("devicePlatform")]
        [JsonConverter(typeof(StringEnumConverter))]
        public DevicePlatform DevicePlatform { get; set; }

        [JsonProperty("needCheckDidfStatus")]
        public bool NeedCheckDidfStatus { get; set; }
    }
}
