/*
 * Describes one optional unit of a device by numeric type, description and location code.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

public class OptionUnitDto
{
    [JsonProperty(PropertyName = "optionUnitType")]
    public int OptionUnitType { get; set; }

    [JsonProperty(PropertyName = "optionUnitDescription")]
    public string? OptionUnitDescription { get; set; }

    [JsonProperty(PropertyName = "optionUnitLocation")]
    public int OptionUnitLocation { get; set; }
}
