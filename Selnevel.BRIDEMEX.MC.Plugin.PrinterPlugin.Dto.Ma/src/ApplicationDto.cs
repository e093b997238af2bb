/*
 * Describes an application on a device by id, name, version, lifecycle status, platform and type,
 * for JSON exchange.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

public class ApplicationDto
{
    #region Public Enumerations

    public enum AppStatus
    {
        Installed,
        Started,
        Stopped,
        Starting,
        Stopping,
        Selected,
        Unselected,
        Uninstalled,
        Unknown
    }

    public enum ApplicationPlatform
    {
        Meap,
        Aladdin,
        Unknown,
    }

    public enum MeapApplicationType
    {
        Normal,
        System,
        SystemUpgrade,
        LoginService,
        CpLogin,
        Installer,
        Unknown,
        OptionProduct,
        JavaUI,
        SDK,
    }

    #endregion Public Enumerations

    #region Public Properties

    [JsonProperty(PropertyName = "id")]
    public string? Id { get; set; }

    [JsonProperty(PropertyName = "name")]
    public string? Name { get; set; }

    [JsonProperty(PropertyName = "version")]
    public string? Version { get; set; }

    /// <summary>
    /// Status and Platform have no string converter, so they are written as enum numbers, and
    /// reordering members of AppStatus or ApplicationPlatform changes what stored JSON means.
    /// </summary>
    [JsonProperty(PropertyName = "status")]
    public AppStatus Status { get; set; }

    /// <summary>
    /// AppType alone is written as the member name, so renaming a MeapApplicationType member
    /// changes the JSON text instead.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    [JsonProperty(PropertyName = "type")]
    public MeapApplicationType AppType { get; set; }

    [JsonProperty(PropertyName = "platform")]
    public ApplicationPlatform Platform { get; set; }

    #endregion Public Properties
}
