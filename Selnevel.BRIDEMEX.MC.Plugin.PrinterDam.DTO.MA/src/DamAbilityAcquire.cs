using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA
{
    /// <summary>
    /// Result of ability acquire.
    /// </summary>
    public class DamAbilityAcquireResultDto
    {
        /// <summary>
        /// Hook name.
        /// </summary>
        public const string HookerName = "DamAbilityAcquire";

        /// <summary>
        /// The current platform of device.
        /// </summary>
        [JsonProperty("platform")]
        public ApplicationPlatform Platform { get; set; }
    }

    /// <summary>
    /// Application platform of device.
    /// </summary>
    public enum ApplicationPlatform
    {
        /// <summary>
        /// Meap.
        /// </summary>
        Meap = 0,

        /// <summary>
        /// Aladdin.
        /// </summary>
        Aladdin = 1,

        /// <summary>
        /// Unknown.
        /// </summary>
        Unknown = 2
    }
}
