/*
 * Holds the JSON shape of one attribute update result, with the attribute name, its from and to
 * values and an SNMP status, all as strings, plus the owner class name constant.
 */
using Newtonsoft.Json;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Tasks.DeviceAttributeUpdate
{
    public class DeviceAttributeUpdateResult
    {
        [JsonProperty("attributeName")]
        public string AttributeName { get; set; }

        [JsonProperty("from")]
        public string From { get; set; }

        [JsonProperty("to")]
        public string To { get; set; }

        [JsonProperty("snmpStatus")]
        public string SnmpStatus { get; set; }
    }

    public sealed class DeviceAttributeUpdateInternalTask
    {
        public const string OWNERKLASS = "DeviceAttributeUpdate";
    }

}
