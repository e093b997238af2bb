/*
 * Defines the application-distribution task: it registers under the hook name
 * "DamApplicationDistribute", runs its subtasks as DamApplicationInstallSubtask by full type name,
 * and parses subtask contents as InstallApplicationsDto JSON.
 */
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.ApplicationDistribute
{
    public class DamApplicationInstallTask : DistributionTaskBase
    {
        internal override string HookerName
        {
            get
            {
                return "DamApplicationDistribute";
            }
        }

        protected override string SubtaskFullName
        {
            get
            {
                // The subtask is referred to by its full type name, so renaming the class or
                // moving its namespace changes this value.
                return typeof(DamApplicationInstallSubtask).FullName;
            }
        }

        protected override object DeserializeContents(string contents)
        {
            return JsonConvert.DeserializeObject<InstallApplicationsDto>(contents);
        }
    }
}
