/*
 * Declares a queue contract over subtask instances, with a size count, two ways to dequeue, an
 * executability check and an interval as a double.
 */
using NLog;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.DTO;

namespace Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase
{
    public interface ISubtaskPreQueue
    {
        int Count { get; }
        SubtaskInstanceDTO Dequeue();
        SubtaskInstanceDTO DequeueForce();
        bool HasExecutable();
        double IntervalToNextTime();
    }
}
