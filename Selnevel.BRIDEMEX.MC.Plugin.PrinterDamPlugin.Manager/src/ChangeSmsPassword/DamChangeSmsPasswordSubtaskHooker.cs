/*
 * Passes a finished change-SMS-password subtask through unchanged. It reads the subtask's
 * ChangeSmsPasswordDto result only to log a warning when a completed subtask has none.
 */
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using Selnevel.BRIDEMEX.MC.TaskControl;
using NLog;
using System.Diagnostics;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.ChangeSmsPassword
{
    public class DamChangeSmsPasswordSubtaskHooker : SubtaskHooker
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        public override SubtaskInstanceDTO Hook(SubtaskInstanceDTO i_in)
        {
            s_logger.Debug("enter with device: {0}", i_in?.DeviceId);
            // A null subtask is returned as is, before any parsing.
            if (i_in == null)
                return i_in;

            var result = Tasks.SubtaskResultExtension.SubtaskResultSerializer.Serialize<ChangeSmsPasswordDto>(i_in);

            // Only COMPLETED is checked; a failed or pending subtask with no result causes no
            // warning.
            if (i_in.Status == SubtaskInstanceDTO.TaskStatus.COMPLETED && result == null)
            {
                s_logger.Warn("no result in change SMS password result.");
            }

            return i_in;
        }
    }
}
