/*
 * Pairs a marker index with its colorant value under the short keys "i" and "v".
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

public class ColorantDto
{
    [JsonProperty(PropertyName = "i")]
    public int PrtMarkerColorantMarkerIndex { get; set; }

    [JsonProperty(PropertyName = "v")]
    public string? PrtMarkerColorantValue { get; set; }
}
