/*
 * Extends the shared device record with printer values: maximum media path speed with its unit and
 * the number of colors, each -1 or Unknown until set.
 */
using Selnevel.BRIDEMEX.MC.DTO.MA;

using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

public class PrinterDto : DeviceDTO
{
    public const string DeviceTypeName = "Printer";

    [JsonProperty(PropertyName = "mediaPathMaxSpeed")]
    public int MediaPathMaxSpeed { get; set; } = -1;

    [JsonProperty(PropertyName = "mediaPathMaxSpeedPrintUnit")]
    public MaxSpeedPrintUnit MediaPathMaxSpeedPrintUnit { get; set; } = MaxSpeedPrintUnit.Unknown;

    [JsonProperty(PropertyName = "numOfColors")]
    public int NumOfColors { get; set; } = -1;

    /// <summary>
    /// Values are explicit and skip 0 to 2 and 10 to 15, so a new member needs its own number; with
    /// no string converter they serialize as numbers.
    /// </summary>
    public enum MaxSpeedPrintUnit
    {
        Unknown = -1,

        TenThousandthsOfInchesPerHour = 3,

        MicrometersPerHour = 4,

        /// <summary>
        /// 文字/H
        /// </summary>
        CharactersPerHour = 5,

        /// <summary>
        /// 行/H
        /// </summary>
        LinesPerHour = 6,

        /// <summary>
        /// 印影/H
        /// </summary>
        ImpressionsPerHour = 7,

        /// <summary>
        /// 枚/H
        /// </summary>
        SheetsPerHour = 8,

        DotRowPerHour = 9,
        FeetPerHour = 16,
        MetersPerHour = 17
    }

    public PrinterDto()
    {
    }

    /// <summary>
    /// Hands the device record to the base constructor; the printer properties keep their -1 and
    /// Unknown defaults.
    /// </summary>
    public PrinterDto(DeviceDTO deviceDto)
        : base(deviceDto)
    {
    }
}
