/*
 * Describes one language interpreter by numeric language family, description, language level and
 * version.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

public class InterpreterDto
{
    [JsonProperty(PropertyName = "langFamily")]
    public int LangFamily { get; set; }

    [JsonProperty(PropertyName = "description")]
    public string? Description { get; set; }

    [JsonProperty(PropertyName = "langLevel")]
    public string? LangLevel { get; set; }

    [JsonProperty(PropertyName = "version")]
    public string? Version { get; set; }
}
