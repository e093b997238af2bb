using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA
{
    /// <summary>
    /// Represents operation result of starting application.
    /// </summary>
    public class StartApplicationResultDto : StartOrStopApplicationResultDtoBase
    {
        /// <summary>
        /// Hook name.
        /// </summary>
        public const string HookerName = "DamApplicationStart";
    }

    /// <summary>
    /// Represents operation result of stopping application.
    /// </summary>
    public class StopApplicationResultDto : StartOrStopApplicationResultDtoBase
    {
        /// <summary>
        /// Hook name.
        /// </summary>
        public const string HookerName = "DamApplicationStop";
    }

    /// <summary>
    /// Start/Stop application result dto base.
    /// </summary>
    public class StartOrStopApplicationResultDtoBase
    {
        /// <summary>
        /// Application.
        /// </summary>
        [JsonProperty("applications")]
        public IList<PowerResultAppInfo> Applications { get; set; } =
            new List<PowerResultAppInfo>();
    }

    /// <summary>
    /// Operation result of start or stop application.
    /// </summary>
    public class PowerResultAppInfo
    {
        /// <summary>
        /// Indicates whether operation is successful.
        /// </summary>
        [JsonProperty("isSucceed")]
        public bool IsSucceed { get; set; }

        /// <summary>
        /// Message.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Application type.
        /// </summary>
        [JsonProperty("type")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ApplicationDto.ApplicationType Type { get; set; }

        /// <summary>
        /// Target versions.
        /// </summary>
        [JsonProperty("targetVersions")]
        public string TargetVersions { get; set; }

        /// <summary>
        /// Application identifier.
        /// </summary>
        [JsonProperty("applicationId")]
        public Guid ApplicationId { get; set; } = Guid.Empty;

        /// <summary>
        /// Version.
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; } = string.Empty;

        /// <summary>
        /// Error code.
        /// </summary>
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; } = string.Empty;

        /// <summary>
        /// Name.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;
    }

    /// <summary>
    /// Start or stop application dto.
    /// </summary>
    public class StartStopApplicationDto
    {
        /// <summary>
        /// Application identifier.
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }

        /// <summary>
        /// Target versions.
        /// </summary>
        [JsonProperty("versions")]
        public string[] Versions { get; set; }

        /// <summary>
        /// Name of the application that needs to be started or stopped.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// The version of the inner application that needs to be started or stopped.
        /// If it's not null, then the application should be login-application.
        /// And the Id would be id of login application. ApplicationId is the inner application id.
        /// </summary>     
        [JsonProperty("installedappversion")]
        public string InstalledAppVersion { get; set; }

        /// <summary>
        /// Application type.
        /// </summary>
        [JsonProperty("type")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ApplicationDto.ApplicationType Type { get; set; }
    }

    /// <summary>
    /// Start or stop application info.
    /// </summary>
    public class StartStopAppInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StartStopAppInfo"/> class.
        /// </summary>
        public StartStopAppInfo(string name, string versions)
        {
            // Stores the arguments exactly as given, with no null or empty check, so a null name
            // or versions serializes as a JSON null. Unlike StartStopApplicationDto, which carries
            // a string array of versions, this type holds versions as one string, so a caller with
            // several target versions has to join them into a single value before building it.
            // With no parameterless constructor, Json.NET deserializes this type by calling this
            // constructor and matching the "name" and "versions" JSON keys to the parameters by
            // name, so renaming either parameter silently leaves that property null after reading.
            Name = name;
            // Versions keeps the caller's string as it is; nothing here splits, trims or validates
            // it, so whatever format the caller chose reaches the wire unchanged.
            Versions = versions;
        }

        /// <summary>
        /// Name of the application that needs to be started or stopped.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Target versions.
        /// </summary>
        [JsonProperty("versions")]
        public string Versions { get; set; }
    }
}
