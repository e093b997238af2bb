/*
 * Gives tasks access to task and subtask instance records and to named task configuration values,
 * and lets them post a subtask's status and result for a device; the second PostSubtaskResult
 * overload also passes a post id and a sequence number.
 */
using Selnevel.BRIDEMEX.MC.DTO.MA;
using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Agent.Task
{
    public interface ITaskApi
    {
        TaskInstanceDTO GetTaskInstance(Guid instanceId);
        ICollection<SubtaskInstanceDTO> GetSubtaskInstances(Guid instanceId);
        SubtaskInstanceDTO GetSubtaskInstance(Guid instanceId);

        string GetTaskConfig(string klass, Guid instanceId, string name, string[] args);
        void PostSubtaskResult(string hooker, Guid instanceId, Guid deviceId, string contents, SubtaskInstanceDTO.TaskStatus status, string result, bool isDirect);
        void PostSubtaskResult(string hooker, Guid instanceId, Guid deviceId, string contents, SubtaskInstanceDTO.TaskStatus status, string result, bool isDirect, Guid postId, int seq);
    }
}
