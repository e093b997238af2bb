/*
 * Holds discovery inputs: whether to use agent addresses, host names, single IPv4 addresses, IPv4
 * ranges and an SLP hop count.
 */
using System.Collections.Generic;

using Selnevel.BRIDEMEX.MC.Commons.IPUtils;

using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

public class DiscoverySettingsDto
{
    #region Public Properties

    [JsonProperty("useAgentAddresses")]
    public bool UseAgentAddresses { get; set; }

    /// <summary>
    /// Defaults to an empty array, which as an ICollection is fixed size, so replace the collection
    /// rather than adding to it.
    /// </summary>
    [JsonProperty("hostnames", Required = Required.Default)]
    public ICollection<string> Hostnames { get; set; } = new string[] { };

    /// <summary>
    /// IPv4 addresses travel as long numbers, not dotted text.
    /// </summary>
    [JsonProperty("ipV4Addresses")]
    public ICollection<long>? IPv4Addresses { get; set; }

    [JsonProperty("ipV4AddressRanges")]
    public ICollection<AddressRange>? IPv4AddressRanges { get; set; }

    [JsonProperty("slpHops")]
    public int SlpHops { get; set; }

    #endregion Public Properties
}
