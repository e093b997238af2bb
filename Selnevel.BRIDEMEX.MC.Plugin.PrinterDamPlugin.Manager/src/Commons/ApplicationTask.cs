/*
 * JSON payload types for task contents: the base carries a "targetSelection" flag, and the
 * start/stop variant adds a list of StartStopApplicationDto items under "startStopApplications".
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Commons
{
    public class ApplicationTaskContentsBase
    { 
        [JsonProperty("targetSelection")]
        public bool TargetSelection { get; set; }
    }

    public class ApplicationStartStopTaskContents : ApplicationTaskContentsBase
    {
        [JsonProperty("startStopApplications")]
        public ICollection<StartStopApplicationDto> ApplicationSettings { get; set; }
    }
}
