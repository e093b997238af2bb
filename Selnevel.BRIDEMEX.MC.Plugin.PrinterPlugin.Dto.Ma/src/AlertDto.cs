/*
 * Holds one printer alert in compact JSON with short keys, and lets callers compare two alerts by
 * identity regardless of severity, location, duration or description.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

public class AlertDto
{
    #region Public Properties

    [JsonProperty(PropertyName = "sl")]
    public int PrtAlertSeverityLevel { get; set; }

    [JsonProperty(PropertyName = "tl")]
    public int PrtAlertTrainingLevel { get; set; }

    [JsonProperty(PropertyName = "g")]
    public int PrtAlertGroup { get; set; }

    [JsonProperty(PropertyName = "gi")]
    public int PrtAlertGroupIndex { get; set; }

    [JsonProperty(PropertyName = "l")]
    public int PrtAlertLocation { get; set; }

    [JsonProperty(PropertyName = "c")]
    public int PrtAlertCode { get; set; }

    [JsonProperty(PropertyName = "t")]
    public uint Duration { get; set; }

    /// <summary>
    /// Duration is counted in hundredths of a second, consistent with DurationSeconds, so 13000
    /// gives 2 here with the remainder truncated.
    /// </summary>
    [JsonIgnore]
    public uint DurationMinutes => Duration / 6000;

    /// <summary>
    /// Integer division: 13000 gives 130 seconds.
    /// </summary>
    [JsonIgnore]
    public uint DurationSeconds => Duration / 100;

    [JsonProperty(PropertyName = "des")]
    public string? PrtAlertDescription { get; set; }

    [JsonIgnore]
    public byte[]? AlertDescription { get; set; }

    #endregion Public Properties

    #region Public Methods

    /// <summary>
    /// Only the code, group and group index decide sameness.
    /// </summary>
    public bool IsSame(AlertDto with)
    {
        return PrtAlertCode == with.PrtAlertCode && PrtAlertGroup == with.PrtAlertGroup && PrtAlertGroupIndex == with.PrtAlertGroupIndex;
    }

    #endregion Public Methods
}
