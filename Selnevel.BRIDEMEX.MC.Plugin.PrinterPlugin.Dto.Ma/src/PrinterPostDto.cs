/*
 * A printer record with an optional collection of device credentials attached.
 */
using System.Collections.Generic;

using Selnevel.BRIDEMEX.MC.DTO.MA;

using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

public class PrinterPostDto : PrinterDto
{
    [JsonProperty(PropertyName = "credentials")]
    public ICollection<DeviceAuthInfoDto>? Credentials { get; set; }
}
