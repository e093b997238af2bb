/*
 * Defines the uninstall task contents and the runner that supplies their applicationSettings list
 * as subtask content, tagged with a fixed owner name.
 */
using System.Collections.Generic;
using NLog;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Commons;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.ApplicationUninstall
{
    public class ApplicationUninstallTaskContents : ApplicationTaskContentsBase
    {
        /// <summary>
        /// Maps the applicationSettings JSON key; this list is the only part of the contents
        /// forwarded as subtask content.
        /// </summary>
        [JsonProperty("applicationSettings")]
        public ICollection<PrinterDam.DTO.MA.InstalledApplicationDto> ApplicationSettings { get; set; }
    }

    public class DamApplicationUninstallTaskRunner : DamTaskRunnerBase<ApplicationUninstallTaskContents>
    {
        private const string OWNERCLASS = "DamApplicationUninstall";

        protected override string GetSubtaskContent(ScheduledTask task)
        {
            var contents = JsonConvert.DeserializeObject<ApplicationUninstallTaskContents>(task.Contents);
            return JsonConvert.SerializeObject(contents.ApplicationSettings);
        }

        /// <summary>
        /// Constant tag handed to DamTaskRunnerBase for this runner.
        /// </summary>
        protected override string GetOwnerKlass()
        {
            return OWNERCLASS;
        }
    }
}
