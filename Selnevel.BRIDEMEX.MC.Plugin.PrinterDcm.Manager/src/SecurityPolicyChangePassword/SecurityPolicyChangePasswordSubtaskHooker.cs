/*
 * Checks a change-password subtask as it passes through the hook. Null input returns null;
 * otherwise the subtask's result is read as a SecurityPolicyChangePasswordResultDto, and a warning
 * is logged when a COMPLETED subtask has none.
 */
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicyChangePassword;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.Tasks;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SecurityPolicyChangePassword
{
    public class SecurityPolicyChangePasswordSubtaskHooker : SubtaskHooker
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        public override SubtaskInstanceDTO Hook(SubtaskInstanceDTO i_in)
        {
            s_logger.Debug("SecurityPolicyChangePasswordSubtaskHooker process device {0}", i_in?.DeviceId);

            if (i_in == null)
            {
                return null;
            }
            // The parsed result is only checked for null, and the input subtask is returned
            // unchanged whether or not a result was found.
            var result = Selnevel.BRIDEMEX.MC.Tasks.SubtaskResultExtension.SubtaskResultSerializer.Serialize<SecurityPolicyChangePasswordResultDto>(i_in);
            if (i_in.Status == SubtaskInstanceDTO.TaskStatus.COMPLETED && result == null)
            {
                s_logger.Warn("no result in security policy change password result.");
            }
            return i_in;
        }
    }
}
