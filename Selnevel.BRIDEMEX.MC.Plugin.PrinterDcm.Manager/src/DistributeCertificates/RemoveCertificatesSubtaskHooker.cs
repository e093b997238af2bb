/*
 * Hands each remove-certificates subtask instance back as it came: Hook returns the object it
 * receives, so this hooker makes no change.
 */
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DistributeCertificates;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DistributeCertificates
{
    public class RemoveCertificatesSubtaskHooker : SubtaskHooker
    {
        public override global::Selnevel.BRIDEMEX.MC.DTO.MA.SubtaskInstanceDTO Hook(global::Selnevel.BRIDEMEX.MC.DTO.MA.SubtaskInstanceDTO i_in)
        {
            return i_in;
        }
    }
}
