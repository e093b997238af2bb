/*
 * Declares the license-distribution task. It names its hook, points to DamLicenseDistributeSubtask
 * as the class that runs per device, and deserializes subtask contents as DistributeLicensesDto,
 * the same type the subtask parses from its contents.
 */
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.LicenseDistribute
{
    public class DamLicenseDistributeTask : DistributionTaskBase
    {
        public DamLicenseDistributeTask()
        {

        }

        internal override string HookerName => "PrinterLicenseUpdater";

        protected override string SubtaskFullName => typeof(DamLicenseDistributeSubtask).FullName;

        protected override object DeserializeContents(string contents)
        {
            return JsonConvert.DeserializeObject<DistributeLicensesDto>(contents);
        }
    }
}
