/*
 * Holds one input tray with type, declared and chosen media dimensions in both feed directions,
 * capacity, current level, status and name, and derives a fill percentage.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

public class InputDto
{
    [JsonProperty(PropertyName = "i")]
    public int PrtInputIndex { get; set; }

    [JsonProperty(PropertyName = "t")]
    public int PrtInputType { get; set; }

    [JsonProperty(PropertyName = "du")]
    public int PrtInputDimUnit { get; set; }

    [JsonProperty(PropertyName = "yd")]
    public int PrtInputMediaDimFeedDirDeclared { get; set; }

    [JsonProperty(PropertyName = "xd")]
    public int PrtInputMediaDimXFeedDirDeclared { get; set; }

    [JsonProperty(PropertyName = "yc")]
    public int PrtInputMediaDimFeedDirChosen { get; set; }

    [JsonProperty(PropertyName = "xc")]
    public int PrtInputMediaDimXFeedDirChosen { get; set; }

    [JsonProperty(PropertyName = "cu")]
    public int PrtInputCapacityUnit { get; set; }

    [JsonProperty(PropertyName = "mc")]
    public int PrtInputMaxCapacity { get; set; }

    [JsonProperty(PropertyName = "cl")]
    public int PrtInputCurrentLevel { get; set; }

    [JsonProperty(PropertyName = "s")]
    public int PrtInputStatus { get; set; }

    [JsonProperty(PropertyName = "n")]
    public string? PrtInputName { get; set; }

    [JsonIgnore]
    public int Percent
    {
        get
        {
            // Yields -1 when capacity is zero or negative or the level is negative, so -1 means
            // the level cannot be computed, not an empty tray.
            if (0 >= PrtInputMaxCapacity || 0 > PrtInputCurrentLevel)
            {
                return -1;
            }
            // Casting to float before dividing avoids integer division: level 125 of 500 gives 25,
            // where int division would give 0.
            return (int)(((float)PrtInputCurrentLevel / PrtInputMaxCapacity) * 100);
        }
    }
}
