/*
 * Extends DcmDataWithoutPwd with a password, serialized as "password" and starting as an empty
 * string.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model
{
    public class DcmData : DcmDataWithoutPwd
    {
        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; } = string.Empty;
    }
}
