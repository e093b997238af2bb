using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA
{
    /// <summary>
    /// ChangeSmsPasswordDto
    /// </summary>
    public class ChangeSmsPasswordDto
    {
        /// <summary>
        /// currentpassword
        /// </summary>
        [JsonProperty(PropertyName = "_currentpassword")]
        public string _CurrentPassword { get; set; } = string.Empty;

        /// <summary>
        /// New password
        /// </summary>
        [JsonProperty(PropertyName = "_newpassword")]
        public string _NewPassword { get; set; } = string.Empty;
    }
    /// <summary>
    /// ChangeSmsPasswordResultDto.
    /// </summary>
    public class ChangeSmsPasswordResultDto
    {
        /// <summary>
        /// Hook name.
        /// </summary>
        public const string HookerName = "DamChangeSmsPassword";

        /// <summary>
        /// Indicates whether changing the password is succeeded.
        /// </summary>
        [JsonProperty(PropertyName = "result")]
        public bool Result { get; set; }
    }
}
