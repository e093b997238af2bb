/*
 * Describes the start-application task to its base class. It names the subtask class by its full
 * type name, parses the JSON contents into a collection of start/stop request DTOs, and returns a
 * fixed hook name.
 */
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.ApplicationStart
{
    public class DamApplicationStartTask : ApplicationControlTaskBase
    {
        protected override string SubtaskClassFullName
        {
            get { return typeof(DamApplicationStartSubtask).FullName; }
        }

        protected override object DeserializeContents(string contents)
        {
            return JsonConvert.DeserializeObject<ICollection<StartStopApplicationDto>>(contents);
        }

        protected override string GetHookerName()
        {
            return "DamApplicationStart";
        }
    }
}
