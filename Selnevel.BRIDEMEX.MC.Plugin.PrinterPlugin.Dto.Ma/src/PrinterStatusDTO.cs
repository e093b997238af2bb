/*
 * Snapshot of a printer's live status in compact JSON: uptime, life count, device status, alerts,
 * console text, inputs, supplies, colorants and finisher supplies. It folds the alerts into one
 * overall severity and one training level by mapping each alert's raw level and keeping the
 * highest.
 */
using System.Collections.Generic;
using System.Linq;

using Selnevel.BRIDEMEX.MC.DTO.MA;

using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

public class PrinterStatusDto
{
    public const string MixerName = "Printer";

    [JsonProperty(PropertyName = "ut")]
    public uint SysUpTime { get; set; }

    [JsonProperty(PropertyName = "lc")]
    public uint PrtMarkerLifeCount { get; set; }

    [JsonProperty(PropertyName = "cu")]
    public int PrtMarkerCounterUnit { get; set; }

    [JsonProperty(PropertyName = "ps")]
    public DevStatus Status { get; set; }

    /// <summary>
    /// The collections start empty so the level methods and callers can enumerate them without null
    /// checks, unless incoming JSON sets one to null.
    /// </summary>
    [JsonProperty(PropertyName = "alerts")]
    public ICollection<AlertDto> Alerts { get; set; } = new List<AlertDto>();

    [JsonProperty(PropertyName = "contents")]
    public ICollection<string>? ConsoleDisplayContents { get; set; }

    [JsonProperty(PropertyName = "sc")]
    public string? ServiceCall { get; set; }

    [JsonProperty(PropertyName = "inputs")]
    public ICollection<InputDto> Inputs { get; set; } = new List<InputDto>();

    [JsonProperty(PropertyName = "supplies")]
    public ICollection<MarkerSuppliesDto> Supplies { get; set; } = new List<MarkerSuppliesDto>();

    [JsonProperty(PropertyName = "colors")]
    public ICollection<ColorantDto> Colors { get; set; } = new List<ColorantDto>();

    [JsonProperty(PropertyName = "finSupply")]
    public ICollection<FinisherSupplyDto> FinSupplies { get; set; } = new List<FinisherSupplyDto>();

    [JsonProperty(PropertyName = "unitCodes")]
    public ICollection<string>? UnitCodes { get; set; }

    public DeviceStatusDTO.SeverityLevel GetSeverityLevel()
    {
        // An empty list returns None before Max, which would throw on an empty sequence; otherwise
        // the mapped level with the highest enum value wins.
        return Alerts.Count == 0? DeviceStatusDTO.SeverityLevel.None : Alerts.Select(a => MapPrtLevel.ToSeverityLevel(a.PrtAlertSeverityLevel)).Max();
    }

    public DeviceStatusDTO.TrainingLevel GetTrainingLevel()
    {
        // Same rule for training levels: None with no alerts, else the largest mapped value.
        return Alerts.Count == 0? DeviceStatusDTO.TrainingLevel.None : Alerts.Select(a => MapPrtLevel.ToTrainingLevel(a.PrtAlertTrainingLevel)).Max();
    }
}
