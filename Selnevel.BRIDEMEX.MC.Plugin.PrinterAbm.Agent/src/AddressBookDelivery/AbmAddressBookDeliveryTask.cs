/*
 * Delivers address books to devices: batch preparation loads the subtask instances, turns each
 * JSON payload into a per-device subtask and registers it by device id. Every subtask goes to the
 * high-priority queue, and the task's file cache is deleted after the last result.
 */
using System;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.MCAgent.TaskAPI;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Selnevel.BRIDEMEX.MC.MCAgent.FileCache;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Agent.AddressBookDelivery
{
	public class AbmAddressBookDeliveryTask : ScheduleTaskbase
	{
		public override SubtaskQueues.QueueName BeforeEnqueueSubtask(Subtask subtask) =>
			SubtaskQueues.QueueName.HighPriority;

		public override void BatchPrepare(string i_taskId, object i_instance)
		{
			base.BatchPrepare(i_taskId, i_instance);
			CommSettings = RouterAPIFacade.GetCommSettings();
			foreach (Subtask subtask in RouterAPIFacade
			         .GetSubtaskInstancesForBatch(Guid.Parse(TaskId)).Select(MapToSubTask))
			{
				// Target holds the device id set in MapToSubTask, so each subtask is keyed by its
				// device Guid.
				AddBatchSubtask(Guid.Parse(subtask.Target), subtask);
			}
		}

		protected override void AfterPostSubtaskResult(bool isLastSubtask)
		{
			if (isLastSubtask)
			{
				// Deleting only after the final result keeps the cache keyed by this task id while
				// earlier subtasks still report.
				FileCacheManager.GetFileCacheAction(TaskId.ToString()).Delete();
			}
		}

		protected override Subtask MapToSubTask(SubtaskInstanceDTO subtaskInstanceDto)
		{
			// The deserialized DTO becomes the subtask payload, and the device id serves as both
			// its identifier and its target.
			AddressBookDeliveryDto dto = JsonConvert.DeserializeObject<AddressBookDeliveryDto>(subtaskInstanceDto.Contents);
			return new Subtask(base.TaskId, subtaskInstanceDto.DeviceId.ToString(), typeof(AbmAddressBookDeliverySubTask).FullName, subtaskInstanceDto.DeviceId.ToString(), dto, TaskAPIController.StatusToStatus(subtaskInstanceDto.Status));
		}

		protected override string GetHookerName()
		{
			return "AbmAddressBookDelivery";
		}
	}
}
