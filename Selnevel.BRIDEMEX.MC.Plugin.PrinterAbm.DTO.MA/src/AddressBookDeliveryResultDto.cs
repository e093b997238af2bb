/*
 * Reports a delivery result for one set type, written as its enum name; HookerName has the same
 * value as AddressBookDeliveryDto.OWNERCLASS.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA
{
    public class AddressBookDeliveryResultDto
    {
        public const string HookerName = "AbmAddressBookDelivery";
        [JsonProperty("settype")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SetType Settype { get; set; }

        [JsonProperty("result")]
        public string AddrBookResult { get; set; }
    }
}
