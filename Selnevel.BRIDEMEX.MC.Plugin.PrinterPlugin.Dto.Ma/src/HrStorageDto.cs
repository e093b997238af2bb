/*
 * Describes one storage area by type code, description, allocation unit and size, and serializes a
 * readable size string computed from unit times size.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

public class HrStorageDto
{
    [JsonProperty(PropertyName = "storageType")]
    public int StorageType { get; set; }

    [JsonProperty(PropertyName = "description")]
    public string? Description { get; set; }

    [JsonProperty(PropertyName = "unit")]
    public int Unit { get; set; }

    [JsonProperty(PropertyName = "size")]
    public int Size { get; set; }

    [JsonProperty(PropertyName = "sizeString")]
    public string SizeString => SizeToString();

    private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };

    public string SizeToString()
    {
        // Multiplying as long keeps unit times size from overflowing int.
        var num = (long)this.Unit * this.Size;
        var idx = 0;
        // A value stays in its unit until it exceeds 10240: 4096000 becomes "4000 KB", while
        // 20000000 goes to 19531 and then "19 MB", truncating each step.
        while (num > 10L * 1024 && idx < Units.Length - 1)
        {
            num /= 1024;
            idx++;
        }
        return $"{num} {Units[idx]}";
    }

    /// <summary>
    /// Numbered from 1, so hrStorageOther is 1 and hrStorageNetworkDisk is 10.
    /// </summary>
    public enum HrStorageType
    {
        hrStorageOther = 1,
        hrStorageRam,
        hrStorageVirtualMemory,
        hrStorageFixedDisk,
        hrStorageRemovableDisk,
        hrStorageFloppyDisk,
        hrStorageCompactDisc,
        hrStorageRamDisk,
        hrStorageFlashMemory,
        hrStorageNetworkDisk
    }
}
