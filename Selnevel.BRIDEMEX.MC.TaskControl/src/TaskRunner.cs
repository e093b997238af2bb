using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;

namespace Selnevel.BRIDEMEX.MC.TaskControl
{
    /// <summary>
    /// Base class for task runners. GoAsync starts a scheduled task, and the virtual hooks return
    /// their input unchanged unless a subclass overrides them.
    /// </summary>
    public abstract class TaskRunner
    {
        public abstract void GoAsync(ScheduledTask i_task);

        /// <summary>
        /// If below is true, please override the below method.
        /// TaskInstance.NeedGetTarget == true
        /// </summary>
        public virtual Guid MakeBatchTaskInstance(ScheduledTask i_task, Guid i_batchTaskId, Guid i_batchTaskInstanceId,
            string regions = "*")
        {
            // Guid.Empty means no batch instance was made.
            return Guid.Empty;
        }

        /// <summary>
        /// Returns task target devices whose agent state is Normal. "*" keeps every region, and a
        /// comma list keeps only devices whose RegionId string matches exactly, so "1, 2" will not
        /// match region 2.
        /// </summary>
        protected ICollection<DeviceBase> GetBatchTarget(Guid i_batchTaskId, string regions)
        {
            if (String.IsNullOrEmpty(regions))
            {
                // A null or empty region list selects no devices, which is not the same as the
                // wildcard.
                return new List<DeviceBase>();
            }

            bool isWildcard = regions == "*";
            List<string> targetRegionIds = regions.Split(',')?.ToList();

            // 配下の数によってはこの処理が重くなる
            List<DeviceBase> devs;
            using (TaskControlProvider taskProvider = new TaskControlProvider())
            using (Node.NodeProvider nodeProvider = new Node.NodeProvider())
            {
                // Loads every agent and joins on AgentId. Devices without a matching agent are
                // dropped, and a device matched by duplicate agent rows appears more than once.
                devs =
                    taskProvider.GetTaskTargetDevices(i_batchTaskId)
                        .Join(nodeProvider.GetAgents(null), dev => dev.AgentId, agent => agent.AgentId,
                        (dev, agent) => new {devices = dev, status = agent.State})
                        .Where(devAgent => devAgent.status == DTO.MA.AgentDTO.AgentState.ACTIVE)
                        .Select(devAgent => devAgent.devices)?.ToList();
            }

            // The wildcard skips region filtering, so the devices of every region are returned.
            if (isWildcard)
            {
                return devs;
            }

            return devs?.Where(d => targetRegionIds.Contains(d.RegionId.ToString()))?.ToList();
        }

        /// <summary>
        /// subtaskResult 形式チェック後に、task結果の出力用の文字列に変換する。
        /// 変換結果は２重にエスケープ処理されるのを抑止するため、
        /// 結果生成時にエスケープ処理を入れる実装の場合はそれを除いた結果を返すこと。
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public virtual string StringifySubtaskResult(string result)
        {
            return result;
        }

        /// <summary>
        /// subtask に追加される task contents を task instance の contents に変換する。
        /// </summary>
        /// <param name="contents"></param>
        /// <returns></returns>
        public virtual string StringifyTaskInstanceContents(string contents)
        {
            return contents;
        }

        /// <summary>
        /// reuse の preprocess として、task instance 情報からコピーするトラッキング情報を作ります。
        /// </summary>
        /// <param name="contents"></param>
        /// <returns></returns>
        public virtual string CopyContentsForRecover(string contents)
        {
            return contents;
        }

        /// <summary>
        /// リカバリ時の処理
        /// </summary>
        public virtual IDictionary<TaskTargetNode.TargetType, ICollection<Guid>> GetRecoveryTaskTargets(Guid instanceId)
        {
            using (TaskControlProvider provider = new TaskControlProvider())
            {
                return provider.GetRecoveryTargets(instanceId);
            }
        }

        /// <summary>
        /// reuse の preprocess として、task instance 情報からコピーするトラッキング情報を作ります。
        /// </summary>
        /// <param name="contents"></param>
        /// <returns></returns>
        public virtual string CopyContentsForDuplicate(string contents)
        {
            return contents;
        }

        /// <summary>
        /// This method is for sub classes.
        /// Override this method if performance improvement is necessary.
        /// NOTE :
        /// For example, some subclass classify tasks handled by subclass and others.
        /// Yet sometimes the subclasss's task instance contains subtasks that must be processed by them self
        /// (TaskCombiner Cancel Task's subtask is Retrieve Task).
        /// And the subtasks are handled by others.
        /// In this case recursive iteration happens, because of the subtasks, subclass's subtasks and so on.
        /// </summary>
        /// <param name="instanceId"></param>
        public virtual void OnEndTask(Guid instanceId)
        {
        }
    }
}
