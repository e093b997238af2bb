/*
 * Describes one firmware component by type, name, localized name, version and revision, with a
 * helper that formats a 16-bit version number.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

public class FirmwareDto
{
    [JsonProperty(PropertyName = "type")]
    public FirmwareType Type { get; set; }

    [JsonProperty(PropertyName = "name")]
    public string? Name { get; set; }

    [JsonProperty(PropertyName = "localize")]
    public string? Localize { get; set; }

    [JsonProperty(PropertyName = "version")]
    public string? Version { get; set; }

    [JsonProperty(PropertyName = "revision")]
    public string? Revision { get; set; }

    public string FormatVersion(ushort i_ver)
    {
        // High and low bytes as two uppercase hex digits each: 0x0A1F becomes "0A.1F".
        return $"{i_ver >> 8:X2}.{i_ver & 0xFF:X2}";
    }
}
