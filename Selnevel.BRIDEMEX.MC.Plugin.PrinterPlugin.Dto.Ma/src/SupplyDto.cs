/*
 * Describes one supply reading: index, name and type as text, level against maximum, a per-mille
 * figure, an estimate, a consumed flag, two timestamps and days remaining.
 */
using System;

using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

public class SupplyDto
{
    [JsonProperty(PropertyName = "index")]
    public string? Index { get; set; }

    [JsonProperty(PropertyName = "name")]
    public string? Name { get; set; }

    [JsonProperty(PropertyName = "type")]
    public string? Type { get; set; }

    [JsonProperty(PropertyName = "level")]
    public long Level { get; set; }

    /// <summary>
    /// Thousandths, so 1000 means full; it is stored as given and not derived from Level and Max
    /// here.
    /// </summary>
    [JsonProperty(PropertyName = "permille")]
    public int PerMille { get; set; }

    [JsonProperty(PropertyName = "max")]
    public long Max { get; set; }

    [JsonProperty(PropertyName = "estimation")]
    public double Estimation { get; set; }

    [JsonProperty(PropertyName = "isconsumed")]
    public bool IsConsumed { get; set; }

    [JsonProperty(PropertyName = "at")]
    public DateTime At { get; set; }

    [JsonProperty(PropertyName = "lastModified")]
    public DateTime LastModified { get; set; }

    [JsonProperty(PropertyName = "daysRemain")]
    public double DaysRemain { get; set; }
}
