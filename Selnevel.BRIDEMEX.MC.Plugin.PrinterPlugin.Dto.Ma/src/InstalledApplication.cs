/*
 * Pairs an installed application's description with its license information; either part may be
 * null.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

public class InstalledApplication
{
    #region Public Properties

    [JsonProperty(PropertyName = "application")]
    public ApplicationDto? Application { get; set; }

    [JsonProperty(PropertyName = "license")]
    public LicenseDto? License { get; set; }

    #endregion Public Properties
}
