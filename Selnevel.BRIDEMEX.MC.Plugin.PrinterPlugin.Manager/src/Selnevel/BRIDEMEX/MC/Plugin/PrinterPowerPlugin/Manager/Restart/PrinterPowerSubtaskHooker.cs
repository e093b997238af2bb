/*
 * Passes each subtask through unchanged before it is sent, and only logs its device id at debug
 * level. A null subtask is logged without throwing and returned as null.
 */
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.TaskControl;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPowerPlugin.Manager.Restart
{
    /// <summary>
    /// Modify sub task before to send
    /// </summary>
    public class PrinterPowerSubtaskHooker : SubtaskHooker
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        public override SubtaskInstanceDTO Hook(SubtaskInstanceDTO i_in)
        {
            s_logger.Debug("PrinterPowerSubtaskHooker process device {0}", i_in?.DeviceId);
            return i_in;
        }
    }
}
