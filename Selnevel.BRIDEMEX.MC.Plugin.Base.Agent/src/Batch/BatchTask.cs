using System;
using System.Collections.Generic;
using System.Linq;

using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;

using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.DTO;

namespace Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.Batch
{
  /// <summary>
  /// Base class for implementing Batch agent tasks. 
  /// </summary>
  public class BatchTask : TaskBase
  {
    /// <summary>
    /// Flattened list of every task reachable from the plan, including If and Else branches, filled
    /// by CreateChildren before any subtask is queued.
    /// </summary>
    private IList<TaskBase> m_children;

    /// <summary>
    /// Instances of all the tasks in the batch
    /// This list should contain all of the children tasks
    /// </summary>
    internal IList<BatchTaskUnitDto> MasterPlan { get; set; }

    #region Protected Methods

    /// <summary>
    /// Sets cancel task 
    /// This method should only be called via the router
    /// </summary>
    protected override void Cancel()
    {
      // Make sure to call the base Cancel as well.
      base.Cancel();
      CancelRequested = true;
    }

    /// <summary>
    /// Entry point for starting the task execution. Subclasses should override this 
    /// method to implement the logic for starting the task for specific devices.
    /// </summary>
    protected override void Go()
    {
      // TaskId must parse as a Guid, or this throws a FormatException before anything is queued.
      var taskInstance = RouterAPIFacade.GetTaskInstance(Guid.Parse(TaskId));

      MasterPlan = JsonConvert.DeserializeObject<IList<BatchTaskUnitDto>>(taskInstance.Contents);

      var subtaskInstances = RouterAPIFacade.GetSubtaskInstances(Guid.Parse(TaskId));

      // Children must exist before any subtask is queued, because OnSubtaskEnd and CancelSubtask
      // look them up in m_children.
      CreateChildren();

        // This is the local time of the agent
      if (!taskInstance.UseTargetTZ)
      {
        // start immediately
        foreach (var instance in subtaskInstances)
        {
          // One subtask per device; the device id serves as both subtask id and target, so
          // OnSubtaskStart can parse Target back into a Guid.
          Enqueue(new Subtask(TaskId, instance.DeviceId.ToString(),
              typeof(BatchSubtask).FullName, instance.DeviceId.ToString(), instance.Contents),
              SubtaskQueues.QueueName.LongTerm);
        }
      }
      else // use target time
      {
        // Each device gets its own start time from the task's local date in that device's
        // timezone, so devices in different zones start at different moments.
        LazyQueue = new LazySubtaskQueue(this);
        foreach (var instance in subtaskInstances)
        {
          var device = RouterAPIFacade.GetDevice(instance.DeviceId);
          LazyQueue.Enqueue(taskInstance.LocalDate, device.Timezone, new Subtask(TaskId, instance.DeviceId.ToString(),
              typeof(BatchSubtask).FullName, instance.DeviceId.ToString(), instance.Contents),
              SubtaskQueues.QueueName.LongTerm);
        }
        // Arm the timer only after every device has been added to the lazy queue.
        LazyQueue.SetTimer();
      }
    }

    /// <summary>
    /// Callback that gets triggered when executing a subtask
    /// </summary>
    /// <param name="i_subtask"></param>
    /// <param name="i_queueName"></param>
    public override void OnSubtaskStart(Subtask i_subtask, SubtaskQueues.QueueName i_queueName)
    {
      // Only subtasks from the LongTerm queue are reported as in progress.
      if (i_queueName == SubtaskQueues.QueueName.LongTerm)
      {
        var taskID = Guid.Parse(i_subtask.TaskId);
        var targetID = Guid.Parse(i_subtask.Target);

        RouterAPIFacade.PostSubtaskResult("Batch", taskID, targetID, i_subtask.Contents, SubtaskInstanceDTO.TaskStatus.RUNNING, string.Empty, false);
      }
    }

    /// <summary>
    /// Callback for when a SubTask is completed (successfully or not)
    /// </summary>
    /// <param name="i_result">SubtaskResult related to subtask being completed</param>
    /// <param name="isLastSubtask">all subtasks are completed</param>
    /// <returns>all subtasks are completed</returns>
    protected override bool OnSubtaskEnd(SubtaskResult i_result, bool isLastSubtask)
    {
      var target = Guid.Parse(i_result.Target);
      // A null result means the device's subtask gave nothing back, so every child subtask still
      // pending for that device is cancelled.
      if (i_result.Result == null)
      {
        foreach (var subtask in GetSubtasksFor(target))
        {
          // This subtask will have its OnSubtaskEnd method called with the result cancel
          CancelSubtask(subtask);
        }
      }

      var taskID = Guid.Parse(TaskId);

      // Anything that is neither Canceled nor Success is reported as Failed.
      var result_status = (i_result.Status == SubtaskResult.StatusCode.Cancel)
          ? SubtaskInstanceDTO.TaskStatus.CANCELED
          : (i_result.Status == SubtaskResult.StatusCode.Success)
          ? SubtaskInstanceDTO.TaskStatus.COMPLETED
          : SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED;

      // A null result is posted as an empty string rather than serialised JSON.
      RouterAPIFacade.PostSubtaskResult("Batch", taskID, target, null, result_status, (i_result.Result != null) ? JsonConvert.SerializeObject(i_result.Result) : string.Empty, IsDirect);

      return isLastSubtask;
    }
    #endregion

    #region Cancel
    /// <summary>
    /// Call the BatchOnSubtaskEnd method to tigger the cancel on the children subtasks
    /// </summary>
    /// <param name="subtask">Subtask that cancel is being called on</param>
    internal void CancelSubtask(Subtask subtask)
    {
      // The cancel is routed through the owning child task's BatchOnSubtaskEnd, so that task
      // handles it as a normal cancelled end.
      var currentSubtask = SubtaskFactory.Create(subtask.Name);
      var task_id = Guid.Parse(subtask.TaskId);

      // GetTaskFor returns null when no child has this task id.
      currentSubtask.TaskBase = GetTaskFor(task_id);
      currentSubtask.TaskBase.BatchOnSubtaskEnd(new SubtaskResult
      {
        TaskId = subtask.TaskId,
        SubtaskId = subtask.SubtaskId,
        Result = null,
        Status = SubtaskResult.StatusCode.Cancel,
        Target = subtask.Target
      });
    }
    #endregion

    #region Children

    /// <summary>
    /// Call the children task's batch prepare 
    /// Also creates the child subtasks
    /// </summary>
    private void CreateChildren()
    {
      m_children = new List<TaskBase>();
      AddToChildren(MasterPlan);
    }

    /// <summary>
    /// Add each task as a child task and make its subtasks
    /// </summary>
    /// <param name="units"></param>
    private void AddToChildren(ICollection<BatchTaskUnitDto> units)
    {
      // Only Task units create children; the If and Else branches of each task are walked
      // recursively, so nested tasks also join m_children.
      if (units == null)
        return;

      foreach (var unit in units.Where(u => u.UnitType == BatchTaskUnitDto.BatchUnitType.Task).ToList())
      {
        var instance = RouterAPIFacade.GetTaskInstance(unit.TaskId);

        var task = TaskFactory.Create(instance.OwnerClass);

        task.BatchPrepare(instance.InstanceId.ToString(), instance);
        m_children.Add(task);
        AddToChildren(unit.If);
        AddToChildren(unit.Else);
      }
    }

    /// <summary>
    /// Get the subtasks for the device
    /// </summary>
    /// <param name="target">id of target device</param>
    /// <returns>List of subtasks that run on the target device</returns>
    internal ICollection<Subtask> GetSubtasksFor(Guid target)
    {
      // Returns one entry per child task, so the count equals the number of children, whatever
      // each child returns.
      return m_children.Select(t => t.BatchGetSubtask(target)).ToList();
    }

    /// <summary>
    /// Get the task to run on for the task id
    /// </summary>
    /// <param name="taskId">id of task to get</param>
    /// <returns>the task with that id</returns>
    internal TaskBase GetTaskFor(Guid taskId)
    {
      var tid = taskId.ToString();
      // Matches on the string form of the Guid, so TaskId must be stored in the same lowercase
      // hyphenated form that Guid.ToString gives.
      return m_children.FirstOrDefault(t => t.TaskId == tid);
    }
    #endregion

    /// <summary>
    /// If cancel has been requested for this task
    /// </summary>
    public bool CancelRequested { get; private set; }
  }
}
