/*
 * Holds one marker supply entry tied to a marker and a colorant by index, with class, type, unit,
 * capacity and level, and derives a fill percentage.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

public class MarkerSuppliesDto
{
    [JsonProperty(PropertyName = "i")]
    public int PrtMarkerSuppliesIndex { get; set; }

    [JsonProperty(PropertyName = "mi")]
    public int PrtMarkerSuppliesMarkerIndex { get; set; }

    [JsonProperty(PropertyName = "ci")]
    public int PrtMarkerSuppliesColorantIndex { get; set; }

    [JsonProperty(PropertyName = "c")]
    public int PrtMarkerSuppliesClass { get; set; }

    [JsonProperty(PropertyName = "t")]
    public int PrtMarkerSuppliesType { get; set; }

    [JsonProperty(PropertyName = "su")]
    public int PrtMarkerSuppliesSupplyUnit { get; set; }

    [JsonProperty(PropertyName = "mc")]
    public int PrtMarkerSuppliesMaxCapacity { get; set; }

    [JsonProperty(PropertyName = "des")]
    public string? PrtMarkerSuppliesDescription { get; set; }

    /// <summary>
    /// Raw description bytes, never serialized; the JSON carries only PrtMarkerSuppliesDescription.
    /// </summary>
    [JsonIgnore]
    public byte[]? MarkerSuppliesDescription { get; set; }

    [JsonProperty(PropertyName = "l")]
    public int PrtMarkerSuppliesLevel { get; set; }

    [JsonIgnore]
    public int Percent
    {
        get
        {
            // Any negative level or non-positive capacity yields -1, which also guards the
            // division below.
            if (0 >= PrtMarkerSuppliesMaxCapacity || 0 > PrtMarkerSuppliesLevel)
            {
                return -1;
            }
            // Truncates toward zero: level 999 of 1000 gives 99, not 100.
            return (int)(((float)PrtMarkerSuppliesLevel / PrtMarkerSuppliesMaxCapacity) * 100);
        }
    }
}
