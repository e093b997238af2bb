/*
 * Holds one finisher supply entry with index, class, type, unit, capacity and current level, and
 * derives a fill percentage from the last two.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

public class FinisherSupplyDto
{
    [JsonProperty(PropertyName = "i")]
    public int FinSupplyIndex { get; set; }

    [JsonProperty(PropertyName = "di")]
    public int FinSupplyDeviceIndex { get; set; }

    [JsonProperty(PropertyName = "c")]
    public int FinSupplyClass { get; set; }

    [JsonProperty(PropertyName = "t")]
    public int FinSupplyType { get; set; }

    [JsonProperty(PropertyName = "d")]
    public string? FinSupplyDescription { get; set; }

    /// <summary>
    /// Raw description bytes kept out of JSON; only FinSupplyDescription is serialized.
    /// </summary>
    [JsonIgnore]
    public byte[]? SupplyDescription { get; set; }

    [JsonProperty(PropertyName = "u")]
    public int FinSupplyUnit { get; set; }

    [JsonProperty(PropertyName = "mc")]
    public int FinSupplyMaxCapacity { get; set; }

    [JsonProperty(PropertyName = "cl")]
    public int FinSupplyCurrentLevel { get; set; }

    [JsonIgnore]
    public int Percent
    {
        get
        {
            // Returns -1 when capacity is zero or negative or the level is negative, which also
            // prevents dividing by zero.
            if (0 >= FinSupplyMaxCapacity || 0 > FinSupplyCurrentLevel)
            {
                return -1;
            }
            // Float division then truncation: level 37 of capacity 50 gives 74; a level above
            // capacity gives more than 100.
            return (int)((float)FinSupplyCurrentLevel / FinSupplyMaxCapacity * 100);
        }
    }
}
