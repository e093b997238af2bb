/*
 * Records one attribute change with its name, old and new values as text, and the SNMP status of
 * the update.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;

public class PrinterAttributeUpdateResult
{
    [JsonProperty("attributeName")]
    public string? AttributeName { get; set; }

    [JsonProperty("from")]
    public string? From { get; set; }

    [JsonProperty("to")]
    public string? To { get; set; }

    [JsonProperty("snmpStatus")]
    public string? SnmpStatus { get; set; }
}
