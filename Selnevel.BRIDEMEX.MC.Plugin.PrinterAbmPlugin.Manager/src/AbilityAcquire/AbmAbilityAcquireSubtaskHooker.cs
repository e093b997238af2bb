/*
 * Handles results of the ability-acquisition subtask: it reads the subtask's payload as an ability
 * result and saves it as an AbmAbility resource for the subtask's device through NodeProvider.
 * Hook and HookDirect share one path, and each returns the instance it was given, so the hook's
 * only effect is the stored resource.
 */
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.AbilityAcquire.Model;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.Tasks.SubtaskResultExtension;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.AbilityAcquire
{
    public class AbmAbilityAcquireSubtaskHooker : SubtaskHooker
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        public override SubtaskInstanceDTO Hook(SubtaskInstanceDTO i_in)
        {
            s_logger.Debug("AbmAbilityAcquireSubtaskHooker process device {0}", i_in?.DeviceId.ToString() ?? "null");
            if (i_in == null)
            {
                return null;
            }
            AbilityAcquireResultDto abilityResult = i_in.Serialize<AbilityAcquireResultDto>();
            // A missing result is logged only when the subtask reports COMPLETED; for any other
            // status the instance is passed on without a log entry.
            if (abilityResult == null)
            {
                if (i_in.Status == SubtaskInstanceDTO.TaskStatus.COMPLETED)
                {
                    s_logger.Warn("null result in abm ability acquier subtask result");
                }
                return i_in;
            }

            using (var np = new NodeProvider())
            {
                // Any exception while storing the resource is caught and discarded, so the subtask
                // instance is still returned.
                try
                {
                    np.SetResources(new List<AbmAbility>
                 {
                     new AbmAbility(i_in.DeviceId, abilityResult)
                 });

                    s_logger.Debug("acquire abm ability, device id is {0}.", i_in?.DeviceId);
                }
                catch
                {
                }
            }

            return i_in;
        }

        public override SubtaskInstanceDTO HookDirect(SubtaskInstanceDTO i_in)
        {
            return Hook(i_in);
        }
    }
}
