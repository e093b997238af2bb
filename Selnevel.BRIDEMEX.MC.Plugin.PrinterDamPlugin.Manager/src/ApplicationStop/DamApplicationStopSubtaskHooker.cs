/*
 * Converts a device's stop-application result into the subtask's stored result. Its Applications
 * list is copied unchanged as the Detail JSON of a SubtaskResultDTO.
 */
using NLog;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Tasks.SubtaskResultExtension;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.ApplicationStop
{
    public class DamApplicationStopSubtaskHooker : SubtaskHooker
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();
        public override SubtaskInstanceDTO Hook(SubtaskInstanceDTO i_in)
        {
            s_logger.Debug("DamApplicationStopSubtaskHooker process device {0}", i_in?.DeviceId);
            StopApplicationResultDto result = i_in?.Serialize<StopApplicationResultDto>();
            // With no instance or no typed result, the instance is returned as is.
            if (result == null)
            {
                return i_in;
            }

            var subtaskResult = new SubtaskResultDTO
            {
                Detail = JsonConvert.SerializeObject(result.Applications)
            };
            // Detail is itself a JSON string, so Result ends up holding JSON nested inside JSON.
            i_in.Result = JsonConvert.SerializeObject(subtaskResult);
            return i_in;
        }
    }
}
