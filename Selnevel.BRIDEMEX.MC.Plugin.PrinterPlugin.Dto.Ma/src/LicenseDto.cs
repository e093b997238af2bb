/*
 * Describes an application's license: whether one is required, its status and an expiration kept
 * as text.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

public class LicenseDto
{
    #region Public Enumerations

    public enum LicenseStatus
    {
        Installed,
        NotInstalled,
        Invalid,
        Overlimit,
        Unnecessary,
        Unknown
    }

    #endregion Public Enumerations

    #region Public Properties

    [JsonProperty(PropertyName = "reqd")]
    public bool Reqd { get; set; }

    /// <summary>
    /// With no string converter, Status is written as a number, Installed being 0 and Unknown 5.
    /// </summary>
    [JsonProperty(PropertyName = "status")]
    public LicenseStatus Status { get; set; }

    [JsonProperty(PropertyName = "expiration")]
    public string? Expiration { get; set; }

    #endregion Public Properties
}
