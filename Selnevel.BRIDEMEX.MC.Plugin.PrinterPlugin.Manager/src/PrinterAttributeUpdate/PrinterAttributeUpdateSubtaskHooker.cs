/*
 * Subtask hook for printer attribute updates that returns the subtask instance unchanged.
 */
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.TaskControl;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterAttributeUpdate
{
    public class PrinterAttributeUpdateSubtaskHooker : SubtaskHooker
    {
        public override SubtaskInstanceDTO Hook(SubtaskInstanceDTO i_in)
        {
            return i_in;
        }

        /// <summary>
        /// Delegates to Hook, so overriding Hook also changes the direct path.
        /// </summary>
        public override SubtaskInstanceDTO HookDirect(SubtaskInstanceDTO i_in)
        {
            return Hook(i_in);
        }
    }
}
