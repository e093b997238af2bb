/*
 * Defines the address book delivery payloads. AddressBookDeliveryDto lists sets as
 * AddressBookSetWoLinksDto items, each holding AddressBookDto entries made of an id and a set
 * type. Alongside the sets it carries the platform, a support flag and a status-check flag.
 * AddressBookDeliverySettingsDto carries the chosen set ids.
 */
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA
{
    public class AddressBookDeliveryDto
    {
        public const string OWNERCLASS = "AbmAddressBookDelivery";

        [JsonProperty("addressBookSets")]
        public IEnumerable<AddressBookSetWoLinksDto> AddressBookSets { get; set; }

        [JsonProperty("platform")]
        [JsonConverter(typeof(StringEnumConverter))]
        public DevicePlatform DevicePlatform { get; set; }

        /// <summary>
        /// The JSON key isAbmSupportDevice differs from the property name, and only the key appears
        /// on the wire.
        /// </summary>
        [JsonProperty("isAbmSupportDevice")]
        public bool IsSupport { get; set; }

        [JsonProperty("needCheckDidfStatus")]
        public bool NeedCheckDidfStatus { get; set; }
    }

    public class AddressBookDeliverySettingsDto
    {
        /// <summary>
        /// Defaults to true, and the id list starts empty, so newly built settings have no null
        /// list.
        /// </summary>
        [JsonProperty("targetSelection")]
        public bool TargetSelection { get; set; } = true;

        [JsonProperty("selectedAddressBookSetIds")]
        public IEnumerable<System.Guid> AddressBookSetIds { get; set; } = new List<System.Guid>();

        [JsonProperty("needCheckDidfStatus")]
        public bool NeedCheckDidfStatus { get; set; }
    }

    public class AddressBookDto
    {
        [JsonProperty("addressBookId")]
        public System.Guid AddressBookId { get; set; }

        [JsonProperty("addressBookSetType")]
        public SetType AddressBookSetType { get; set; }
    }
}
