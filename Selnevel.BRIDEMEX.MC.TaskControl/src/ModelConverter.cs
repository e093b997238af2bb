/*
 * Converts scheduled tasks, task instances, subtask instances, direct subtask instances and agent
 * notifications between their model form and their database entity form, and turns subtask DTOs
 * into model objects. The entity-to-model methods always build a new model object. The
 * model-to-entity methods first ask the DbAccessor for the stored entity by its key and overwrite
 * its fields; they create a new entity, with only the key set up front, when nothing is found.
 * Structured values such as the task schedule and the attachment options are stored as JSON text
 * and are parsed or serialized here with Newtonsoft.Json. Every converter returns null for null
 * input.
 */
using System;
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.TaskControl.DBModel;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.TaskControl
{
    /// <summary>
    /// Holds no state; each result depends only on the arguments and, for the conversions that take
    /// a DbAccessor, on what its lookup returns.
    /// </summary>
    static class ModelConverter
    {
        #region ScheduledTask & ScheduledTaskEntity

        /// <summary>
        /// The integer Type column is cast straight to EditableTask.TaskType, and Schedule is
        /// parsed from its JSON text. A null, empty or whitespace NotifyAttachOptions becomes an
        /// empty dictionary rather than null, so readers of the model can look up keys without a
        /// null check.
        /// </summary>
        internal static ScheduledTask EntityToScheduledTask(ScheduledTaskEntity i_entity)
        {
            if (i_entity == null) { return null; }
            return new ScheduledTask()
            {
                TaskId = i_entity.TaskId,
                OwnerClass = i_entity.OwnerClass,
                Target = i_entity.Target,
                UseTargetTZ = i_entity.UseTargetTZ,
                LocalDate = i_entity.LocalDate,
                Name = i_entity.Name,
                NextDate = i_entity.NextDate,
                Schedule = JsonConvert.DeserializeObject<TaskSchedule>(i_entity.Schedule),
                Type = (EditableTask.TaskType)i_entity.Type,
                TargetSelection = i_entity.TargetSelection,
                Active = i_entity.Active,
                Contents = i_entity._Contents,
                NotifyConditions = i_entity.NotifyConditions,
                NotifyAddresses = i_entity.NotifyAddresses,
                NotifyAttachSubtaskLog = i_entity.NotifyAttachSubtaskLog,
                NotifyAttachFormat = i_entity.NotifyAttachFormat,
                NotifyAttachOptions =
                    !string.IsNullOrWhiteSpace(i_entity.NotifyAttachOptions)
                        ? JsonConvert.DeserializeObject<IDictionary<string, bool>>(i_entity.NotifyAttachOptions)
                        : new Dictionary<string, bool>(),
                AnyRegion = i_entity.AnyRegion,
                LastModified = i_entity.LastModified
            };
        }
        internal static ScheduledTaskEntity ScheduledTaskToEntity(ScheduledTask i_task, DbAccessor i_db)
        {
            if (i_task == null) { return null; }

            // The lookup by TaskId lets the returned entity be either the stored row with updated
            // fields or a new one for insertion; fields this method does not assign keep their
            // stored values.
            ScheduledTaskEntity entity = i_db.GetTask(i_task.TaskId);
            if (entity == null)
            {
                entity = new ScheduledTaskEntity();
                // The key is set only on a new entity, since a found one already carries the same
                // TaskId.
                entity.TaskId = i_task.TaskId;
            }
            entity.OwnerClass = i_task.OwnerClass;
            entity.Target = i_task.Target;
            entity.UseTargetTZ = i_task.UseTargetTZ;
            entity.LocalDate = i_task.LocalDate;
            entity.Name = i_task.Name;
            // A task with no next run date is stored with ScheduleCalculator.ExpiredUTC instead of
            // null.
            entity.NextDate = i_task.NextDate ?? ScheduleCalculator.ExpiredUTC;
            entity.Schedule = JsonConvert.SerializeObject(i_task.Schedule);
            entity.Type = (int)i_task.Type;
            entity.TargetSelection = i_task.TargetSelection;
            entity.Active = i_task.Active;
            entity._Contents = i_task.Contents;
            entity.NotifyAddresses = i_task.NotifyAddresses;
            entity.NotifyConditions = i_task.NotifyConditions;
            entity.NotifyAttachSubtaskLog = i_task.NotifyAttachSubtaskLog;
            entity.NotifyAttachFormat = i_task.NotifyAttachFormat;
            // Null options are stored as null, which EntityToScheduledTask reads back as an empty
            // dictionary, so a null set of options comes back empty after a round trip.
            entity.NotifyAttachOptions =
                i_task.NotifyAttachOptions != null ? JsonConvert.SerializeObject(i_task.NotifyAttachOptions) : null;
            entity.AnyRegion = i_task.AnyRegion;
            // A missing LastModified is filled with the current UTC time at conversion.
            entity.LastModified = i_task.LastModified ?? DateTime.UtcNow;
            return entity;
        }

        #endregion ScheduledTask & ScheduledTaskEntity

        #region TaskInstance & TaskInstanceEntity
        
        /// <summary>
        /// Follows the same pattern as EntityToScheduledTask, with instance fields such as status,
        /// result and regions and without a schedule; blank attachment options again become an
        /// empty dictionary.
        /// </summary>
        internal static TaskInstance EntityToTaskInstance(TaskInstanceEntity i_entity)
        {
            if (i_entity == null) { return null; }
            return new TaskInstance()
            {
                InstanceId = i_entity.InstanceId,
                TaskId = i_entity.TaskId,
                ParentInstanceId = i_entity.ParentInstanceId,
                OwnerClass = i_entity.OwnerClass,
                Target = i_entity.Target,
                UseTargetTZ = i_entity.UseTargetTZ,
                LocalDate = i_entity.LocalDate,
                Contents = i_entity.Contents,
                Name = i_entity.Name,
                Status = i_entity.Status,
                Result = i_entity.Result,
                CreatedDate = i_entity.CreatedDate,
                EndedDate = i_entity.EndedDate,
                Type = (EditableTask.TaskType)i_entity.Type,
                TargetSelection = i_entity.TargetSelection,
                NotifyConditions = i_entity.NotifyConditions,
                NotifyAddresses = i_entity.NotifyAddresses,
                NotifyAttachSubtaskLog = i_entity.NotifyAttachSubtaskLog,
                NotifyAttachFormat = i_entity.NotifyAttachFormat,
                NotifyAttachOptions =
                    !string.IsNullOrWhiteSpace(i_entity.NotifyAttachOptions)
                        ? JsonConvert.DeserializeObject<IDictionary<string, bool>>(i_entity.NotifyAttachOptions)
                        : new Dictionary<string, bool>(),
                Regions = i_entity.Regions
            };
        }
        /// <summary>
        /// Keyed by InstanceId. Unlike ScheduledTaskToEntity, the dates are copied as they are,
        /// with no default for null values.
        /// </summary>
        internal static TaskInstanceEntity TaskInstanceToEntity(TaskInstance i_instance, DbAccessor i_db)
        {
            if (i_instance == null) { return null; }

            TaskInstanceEntity entity = i_db.GetTaskInstance(i_instance.InstanceId);
            if (entity == null)
            {
                entity = new TaskInstanceEntity();
                entity.InstanceId = i_instance.InstanceId;
            }
            entity.TaskId = i_instance.TaskId;
            entity.ParentInstanceId = i_instance.ParentInstanceId;
            entity.OwnerClass = i_instance.OwnerClass;
            entity.Name = i_instance.Name;
            entity.Target = i_instance.Target;
            entity.UseTargetTZ = i_instance.UseTargetTZ;
            entity.LocalDate = i_instance.LocalDate;
            entity.Contents = i_instance.Contents;
            entity.Status = i_instance.Status;
            entity.Result = i_instance.Result;
            entity.CreatedDate = i_instance.CreatedDate;
            entity.EndedDate = i_instance.EndedDate;
            entity.Type = (int)i_instance.Type;
            entity.TargetSelection = i_instance.TargetSelection;
            entity.NotifyAddresses = i_instance.NotifyAddresses;
            entity.NotifyConditions = i_instance.NotifyConditions;
            entity.NotifyAttachSubtaskLog = i_instance.NotifyAttachSubtaskLog;
            entity.NotifyAttachFormat = i_instance.NotifyAttachFormat;
            entity.NotifyAttachOptions =
                i_instance.NotifyAttachOptions != null ? JsonConvert.SerializeObject(i_instance.NotifyAttachOptions) : null;
            entity.Regions = i_instance.Regions;
            return entity;
        }

        #endregion TaskInstance & TaskInstanceEntity

        #region SubtaskInstance & SubtaskInstanceEntity

        /// <summary>
        /// A plain field-by-field copy with no JSON or enum conversion.
        /// </summary>
        internal static SubtaskInstance EntityToSubtaskInstance(SubtaskInstanceEntity i_entity)
        {
            if (i_entity == null) { return null; }
            return new SubtaskInstance()
            {
                InstanceId = i_entity.InstanceId,
                AgentId = i_entity.AgentId,
                DeviceId = i_entity.DeviceId,
                Contents = i_entity.Contents,
                Status = i_entity.Status,
                Result = i_entity.Result,
                EndedDate = i_entity.EndedDate
            };
        }
        /// <summary>
        /// A plain subtask is identified by the combination of InstanceId, AgentId and DeviceId, so
        /// one task instance can have one such row for each agent and device pair.
        /// </summary>
        internal static SubtaskInstanceEntity SubtaskInstanceToEntity(SubtaskInstance i_instance, DbAccessor i_db)
        {
            if (i_instance == null) { return null; }

            SubtaskInstanceEntity entity = i_db.GetSubtaskInstance(i_instance.InstanceId, i_instance.AgentId, i_instance.DeviceId);
            if (entity == null)
            {
                // All three key parts are set only on creation; a found entity already matches
                // them because it was looked up by them.
                entity = new SubtaskInstanceEntity();
                entity.InstanceId = i_instance.InstanceId;
                entity.AgentId = i_instance.AgentId;
                entity.DeviceId = i_instance.DeviceId;
            }
            entity.Contents = i_instance.Contents;
            entity.Status = i_instance.Status;
            entity.Result = i_instance.Result;
            entity.EndedDate = i_instance.EndedDate;
            return entity;
        }
        /// <summary>
        /// Only non-direct DTOs are accepted; a DTO with IsDirect set returns null here, and
        /// DtoToDirectSubtaskInstance rejects the opposite case. No database lookup happens here,
        /// so the result carries only what the DTO holds.
        /// </summary>
        public static SubtaskInstance DtoToSubtaskInstance(SubtaskInstanceDTO i_dto)
        {
            if (i_dto == null || i_dto.IsDirect) { return null; }
            return new SubtaskInstance()
            {
                InstanceId = i_dto.InstanceId,
                AgentId = i_dto.AgentId,
                DeviceId = i_dto.DeviceId,
                Status = i_dto.Status,
                Contents = i_dto.Contents,
                Result = i_dto.Result,
                EndedDate = i_dto.EndedDate
            };
        }

        #endregion SubtaskInstance & SubtaskInstanceEntity

        #region DirectSubtaskInstance & DirectSubtaskInstanceEntity

        /// <summary>
        /// Unlike the plain subtask, a direct subtask also carries OwnerClass.
        /// </summary>
        internal static DirectSubtaskInstance EntityToDirectSubtaskInstance(DirectSubtaskInstanceEntity i_entity)
        {
            if (i_entity == null) { return null; }
            return new DirectSubtaskInstance()
            {
                InstanceId = i_entity.InstanceId,
                AgentId = i_entity.AgentId,
                DeviceId = i_entity.DeviceId,
                OwnerClass = i_entity.OwnerClass,
                Contents = i_entity.Contents,
                Status = i_entity.Status,
                Result = i_entity.Result,
                EndedDate = i_entity.EndedDate
            };
        }
        /// <summary>
        /// A direct subtask is looked up by InstanceId alone.
        /// </summary>
        internal static DirectSubtaskInstanceEntity DirectSubtaskInstanceToEntity(DirectSubtaskInstance i_instance, DbAccessor i_db)
        {
            if (i_instance == null) { return null; }

            DirectSubtaskInstanceEntity entity = i_db.GetDirectSubtaskInstance(i_instance.InstanceId);
            if (entity == null)
            {
                // AgentId and DeviceId are written only when a new entity is created, so an
                // existing entity keeps its stored agent and device even if the model holds
                // different ones.
                entity = new DirectSubtaskInstanceEntity();
                entity.InstanceId = i_instance.InstanceId;
                entity.AgentId = i_instance.AgentId;
                entity.DeviceId = i_instance.DeviceId;
            }
            entity.OwnerClass = i_instance.OwnerClass;
            entity.Contents = i_instance.Contents;
            entity.Status = i_instance.Status;
            entity.Result = i_instance.Result;
            entity.EndedDate = i_instance.EndedDate;
            return entity;
        }
        /// <summary>
        /// Unlike DtoToSubtaskInstance, this only updates a record that already exists. It loads
        /// the stored direct subtask by InstanceId, overwrites its status, contents, result and
        /// ended date from the DTO, and keeps its stored OwnerClass.
        /// </summary>
        public static DirectSubtaskInstance DtoToDirectSubtaskInstance(SubtaskInstanceDTO i_dto, DbAccessor i_db)
        {
            if (i_dto == null || !i_dto.IsDirect) { return null; }
            DirectSubtaskInstance instance = EntityToDirectSubtaskInstance(i_db.GetDirectSubtaskInstance(i_dto.InstanceId));
            // The DTO must come from the same agent and device as the stored record. For example,
            // with a stored record for agent A on device D, a DTO from A and D is applied, while a
            // DTO from another agent, or for an unknown InstanceId, yields null.
            if (instance != null && instance.AgentId == i_dto.AgentId && instance.DeviceId == i_dto.DeviceId)
            {
                instance.Status = i_dto.Status;
                instance.Contents = i_dto.Contents;
                instance.Result = i_dto.Result;
                instance.EndedDate = i_dto.EndedDate;
                return instance;
            }
            else
            {
                return null;
            }
        }

        #endregion DirectSubtaskInstance & DirectSubtaskInstanceEntity

        #region AgentNotification & AgentNotificationEntity

        /// <summary>
        /// A plain field-by-field copy of the notification.
        /// </summary>
        public static AgentNotification EntityToAgentNotification(AgentNotificationEntity i_entity)
        {
            if (i_entity == null) { return null; }
            return new AgentNotification()
            {
                NotificationId = i_entity.NotificationId,
                AgentId = i_entity.AgentId,
                ObserverClass = i_entity.ObserverClass,
                Operation = i_entity.Operation,
                Arguments = i_entity.Arguments,
                CreatedDate = i_entity.CreatedDate
            };
        }
        /// <summary>
        /// Keyed by NotificationId. CreatedDate is copied from the model as it is, so an existing
        /// entity takes the model's value rather than keeping its own.
        /// </summary>
        public static AgentNotificationEntity AgentNotificationToEntity(AgentNotification i_notification, DbAccessor i_db)
        {
            if (i_notification == null) { return null; }

            AgentNotificationEntity entity = i_db.GetAgentNotification(i_notification.NotificationId);
            if (entity == null)
            {
                entity = new AgentNotificationEntity();
                entity.NotificationId = i_notification.NotificationId;
            }
            entity.AgentId = i_notification.AgentId;
            entity.ObserverClass = i_notification.ObserverClass;
            entity.Operation = i_notification.Operation;
            entity.Arguments = i_notification.Arguments;
            entity.CreatedDate = i_notification.CreatedDate;
            return entity;
        }

        #endregion
    }
}
