/*
 * Defines the task that owns uninstall subtasks by naming DamApplicationUninstallSubtask as its
 * subtask class, reading contents as a JSON collection of InstalledApplicationDto, and reporting
 * "DamApplicationUninstall" as its hook name.
 */
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.ApplicationUninstall
{
    public class DamApplicationUninstallTask : ApplicationControlTaskBase
    {
        protected override string SubtaskClassFullName
        {
            get { return typeof(DamApplicationUninstallSubtask).FullName; }
        }

        /// <summary>
        /// This uses the same element type the subtask deserializes from its own Contents.
        /// </summary>
        protected override object DeserializeContents(string contents)
        {
            return JsonConvert.DeserializeObject<ICollection<InstalledApplicationDto>>(contents);
        }

        protected override string GetHookerName()
        {
            return "DamApplicationUninstall";
        }
    }
}
