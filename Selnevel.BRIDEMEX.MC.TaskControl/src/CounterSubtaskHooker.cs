/*
 * Passes each subtask instance to CounterHookerSubcontractor.Hook, then returns null whatever that
 * call does.
 */
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node;

namespace Selnevel.BRIDEMEX.MC.TaskControl
{
    public class CounterSubtaskHooker : SubtaskHooker
    {
        public override SubtaskInstanceDTO Hook(SubtaskInstanceDTO i_in)
        {
            CounterHookerSubcontractor.Hook(i_in);
            return null;
        }
    }
}
