using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Tasks.Batch
{
    /// <summary>
    /// Subtask hooker for Batch
    /// </summary>
    public class BatchSubtaskHooker : SubtaskHooker
    {
        /// <summary>
        /// Execute subtask hook
        /// </summary>
        /// <param name="i_in">Subtask</param>
        public override SubtaskInstanceDTO Hook(SubtaskInstanceDTO i_in)
        {
            // Batch subtasks are passed through unchanged.
            return i_in;
        }
    }
}
