/*
 * Runs a batch plan for one target as a single subtask. The plan is a tree of units: each unit
 * runs one child subtask, then walks its If list on success or its Else list otherwise. A results
 * dictionary, keyed by unit task id, starts with every unit in the tree set to WAITING. After each
 * change the whole dictionary is posted as JSON with RUNNING status. GotoLabel and Purpose units
 * stop the walk with Success or Failed. When the walk ends, leftover child subtasks are cancelled,
 * and a cancel request overrides the final status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Newtonsoft.Json;

using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
namespace Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.Batch
{
    public class BatchSubtask : SubtaskBase
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds the child subtasks for this target. PullOutSubtask removes each subtask it runs,
        /// so whatever remains at the end was never reached and is cancelled by CancelSubtasks.
        /// </summary>
        private ICollection<Subtask> m_subtasks;
        private BatchTask m_batchTask;
        /// <summary>
        /// Maps a task id string to a TaskStatus name. Besides the plan units, it also holds the
        /// batch's own m_taskId, which RunUnit sets to RUNNING.
        /// </summary>
        private IDictionary<string, string> m_results;
        private Guid m_target;
        private Guid m_taskId;

        /// <summary>
        /// Only None counts as not yet executed; RunSubtask returns any other stored status
        /// unchanged instead of running the subtask again.
        /// </summary>
        private static SubtaskResult.StatusCode[] ReadyToRunCodes = new SubtaskResult.StatusCode[]
        {
            SubtaskResult.StatusCode.None,
        };

        private static SubtaskResult.StatusCode[] SuccessCodes = new SubtaskResult.StatusCode[]
        {
            SubtaskResult.StatusCode.Success
        };

        public override SubtaskResult Go(Subtask i_subtask)
        {
            m_batchTask = TaskBase as BatchTask;
            s_logger.Info("name={0}, target={1}", m_batchTask.Name, i_subtask.Target);

            m_taskId = Guid.Parse(i_subtask.TaskId);
            m_target = Guid.Parse(i_subtask.Target);

            // 1. get batch plan
            var plan = m_batchTask.MasterPlan;


            // 2. get subtask list
            m_subtasks = m_batchTask.GetSubtasksFor(m_target);

            // 3. set waiting state.
            m_results = new Dictionary<string, string>();
            // Fills in entries before anything runs. Dictionary.Add throws on a task id that
            // appears twice in the tree, and this call is outside the try.
            SetAllResultWaiting(plan);

            // 4. apply plan
            SubtaskResult.StatusCode statusCode;

            // Any exception becomes Failed, including the InvalidOperationException that RunUnit
            // throws on a cancel request; if cancel was requested, the returned Status is then
            // Cancel.
            try
            {
                var result = RunUnits(plan);
                statusCode = result.SubtaskResult;
            }
            catch
            {
                statusCode = SubtaskResult.StatusCode.Failed;
            }

            // 5. if not all subtask executed then cancel it.
            CancelSubtasks();

            // 6. return result

            var result2 = new SubtaskResult()
            {
                TaskId = i_subtask.TaskId,
                SubtaskId = i_subtask.SubtaskId,
                Status = m_batchTask.CancelRequested ? SubtaskResult.StatusCode.Cancel : statusCode,
                Target = i_subtask.Target,
                Result = m_results
            };

            return result2;
        }

        /// <summary>
        /// Walks depth-first into both branches, because any unit in the tree may end up running.
        /// </summary>
        private void SetAllResultWaiting(ICollection<BatchTaskUnitDto> plan)
        {
            if (plan == null)
                return;

            foreach (var unit in plan)
            {
                m_results.Add(unit.TaskId.ToString(), SubtaskInstanceDTO.TaskStatus.WAITING.ToString());
                SetAllResultWaiting(unit.If);
                SetAllResultWaiting(unit.Else);
            }
        }

        /// <summary>
        /// First cancels subtasks never pulled out (branch not taken or walk stopped early), then
        /// marks every entry still WAITING as CANCELED; ToList copies the matches so the dictionary
        /// can be written while iterating.
        /// </summary>
        private void CancelSubtasks()
        {
            foreach (var subtask in m_subtasks)
            {
                m_batchTask.CancelSubtask(subtask);
                m_results[subtask.TaskId] = SubtaskInstanceDTO.TaskStatus.CANCELED.ToString();
            }

            m_results.Where(r => r.Value == SubtaskInstanceDTO.TaskStatus.WAITING.ToString()).ToList()
                     .ForEach(t =>
                     {
                         m_results[t.Key] = SubtaskInstanceDTO.TaskStatus.CANCELED.ToString();
                     });
        }

        /// <summary>
        /// Runs units in order and returns the last result unless one sets Exit, which ends this
        /// list and every enclosing one, since branch results are returned unchanged. Example: A
        /// succeeds and its If list is a GotoLabel, so RunUnit(A) returns (true, Success) and
        /// sibling B never runs. A null or empty list gives (false, Success).
        /// </summary>
        private UnitResult RunUnits(ICollection<BatchTaskUnitDto> units)
        {
            if (units == null)
                return new UnitResult(false, SubtaskResult.StatusCode.Success);

            var result = new UnitResult(false, SubtaskResult.StatusCode.Success);
            foreach (var unit in units)
            {
                result = RunUnit(unit);

                if (result.Exit)
                {
                    return result;
                }
            }
            return result;
        }

        private UnitResult RunUnit(BatchTaskUnitDto unit)
        {
            // Checked before every unit; Go catches the exception.
            if (m_batchTask.CancelRequested)
                throw new InvalidOperationException("cancel requested.");

            if (unit.UnitType == BatchTaskUnitDto.BatchUnitType.GotoLabel || unit.UnitType == BatchTaskUnitDto.BatchUnitType.Purpose)
            {
                // GotoLabel ends the batch successfully and Purpose ends it failed; each marks its
                // own entry COMPLETED or COMPLETED_FAILED.
                var subtaskResult = unit.UnitType == BatchTaskUnitDto.BatchUnitType.GotoLabel ? SubtaskResult.StatusCode.Success : SubtaskResult.StatusCode.Failed;
                UpdateSubtaskResult(unit.TaskId, SubtaskResultToTaskStatus(subtaskResult));
                return new UnitResult(true, subtaskResult);
            }

            // 1. change state to Running
            UpdateSubtaskResult(m_taskId, SubtaskInstanceDTO.TaskStatus.RUNNING);
            // Each UpdateSubtaskResult call posts, so starting a unit posts twice: once for the
            // batch's own id and once for the unit.
            UpdateSubtaskResult(unit.TaskId, SubtaskInstanceDTO.TaskStatus.RUNNING);

            // 2. run one subtask, will update the subtask state to: Success | Failed | Cancelled
            var result = RunSubtask(unit.TaskId);

            // 3. Update subtask record result
            UpdateSubtaskResult(unit.TaskId, SubtaskResultToTaskStatus(result));

            // 4. If OK and exist If branch -> execute If branch 
            if (IsSuccess(result) && unit.If != null && unit.If.Any())
            {
                // The branch's result replaces this unit's result, so a failing last unit in the
                // If list makes the chain report failure.
                return RunUnits(unit.If);
            }

            // 5. If failed and exist else branch -> execute else branch
            if (!IsSuccess(result) && unit.Else != null && unit.Else.Any())
            {
                return RunUnits(unit.Else);
            }

            // Exit is false, so the caller moves on to the next sibling.
            return new UnitResult(false, result);
        }

        /// <summary>
        /// Every call posts the whole dictionary under the batch's task id and target, always with
        /// RUNNING status; the final status comes only from Go's return value.
        /// </summary>
        private void UpdateSubtaskResult(Guid taskId, SubtaskInstanceDTO.TaskStatus taskStatus)
        {
            m_results[taskId.ToString()] = taskStatus.ToString();
            RouterAPIFacade.PostSubtaskResult("Batch", Guid.Parse(m_batchTask.TaskId), m_target, null, 
                SubtaskInstanceDTO.TaskStatus.RUNNING, JsonConvert.SerializeObject(m_results), false);
        }

        /// <summary>
        /// A subtask missing for this task id counts as Failed, so the unit's Else branch can run.
        /// </summary>
        private SubtaskResult.StatusCode RunSubtask(Guid taskId)
        {
            var subtask = PullOutSubtask(taskId);
            if (subtask == null)
            {
                return SubtaskResult.StatusCode.Failed;
            }

            if (!IsUnexecuted(subtask.Status))
            {
                s_logger.Info("{0} for {1} has alreadey been executed.", subtask.Name, subtask.Target);
                return subtask.Status;
            }

            var task = SubtaskFactory.Create(subtask.Name);
            // The child runs against the batch's task object for this unit. BatchOnSubtaskEnd gets
            // the child's result, including a Failed result built from a thrown exception.
            task.TaskBase = m_batchTask.GetTaskFor(taskId);
            SubtaskResult result;
            try
            {
                s_logger.Info("execute task {0} for {1}.", subtask.Name, subtask.Target);
                result = task.Go(subtask);
                s_logger.Info("result of task {0} for {1}: {2}", subtask.Name, subtask.Target, result.Status);
            }
            catch (Exception e)
            {
                s_logger.Warn(e, "Subtask '{0}' throws exception", subtask);
                s_logger.Error(e.StackTrace);
                result = new SubtaskResult()
                {
                    Status = SubtaskResult.StatusCode.Failed,
                    Result = e
                };
            }
            task.TaskBase.BatchOnSubtaskEnd(result);

            return result.Status;
        }

        private bool IsUnexecuted(SubtaskResult.StatusCode status)
        {
            return ReadyToRunCodes.Contains(status);
        }

        private bool IsSuccess(SubtaskResult.StatusCode status)
        {
            return SuccessCodes.Contains(status);
        }

        /// <summary>
        /// Matches on Guid.ToString(), the lowercase hyphenated form, against TaskId with
        /// case-sensitive string equality.
        /// </summary>
        private Subtask PullOutSubtask(Guid taskId)
        {
            var id = taskId.ToString();
            var subtask = m_subtasks.FirstOrDefault(s => s != null && s.TaskId == id);
            if (subtask != null)
            {
                m_subtasks.Remove(subtask);
            }
            return subtask;
        }

        /// <summary>
        /// Everything other than Success and Cancel, None included, maps to COMPLETED_FAILED.
        /// </summary>
        private SubtaskInstanceDTO.TaskStatus SubtaskResultToTaskStatus(SubtaskResult.StatusCode subtaskResult)
        {
            switch (subtaskResult)
            {
                case SubtaskResult.StatusCode.Success: return SubtaskInstanceDTO.TaskStatus.COMPLETED;
                case SubtaskResult.StatusCode.Cancel: return SubtaskInstanceDTO.TaskStatus.CANCELED;
                default: return SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED;
            }
        }
    }

    /// <summary>
    /// Exit true tells RunUnits to stop walking at every level; SubtaskResult carries the status
    /// that becomes the batch's result.
    /// </summary>
    internal class UnitResult
    {
        public UnitResult(bool exit, SubtaskResult.StatusCode subtaskResult)
        {
            Exit = exit;
            SubtaskResult = subtaskResult;
        }
        public bool Exit { get; set; }

        public SubtaskResult.StatusCode SubtaskResult { get; set; }
    }
}
