/*
 * Posting outcome of a registration. StringEnumConverter makes Json.NET write it as "Success" or
 * "MismatchError" rather than 0 or 1.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Model
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RegisterPostingResult
    {
        Success = 0,
        MismatchError = 1,
    }
}
