/*
 * Reports a printer discovery run: counts of discovered, unmanaged and added devices, scan
 * progress against the scan total, and the found printers with their credentials.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

public class DiscoveryResultDto
{
    public const string HookerName = "PrinterDiscovery";

    [JsonProperty(PropertyName = "discovered")]
    public long Discovered { get; set; }

    [JsonProperty(PropertyName = "scanTotal")]
    public long ScanTotal { get; set; }

    [JsonProperty(PropertyName = "scanProgress")]
    public long ScanProgress { get; set; }

    [JsonProperty(PropertyName = "printers")]
    public ICollection<PrinterPostDto>? Printers { get; set; }

    [JsonProperty(PropertyName = "unmanaged")]
    public long Unmanaged { get; set; }

    [JsonProperty(PropertyName = "added")]
    public long Added { get; set; }
}
