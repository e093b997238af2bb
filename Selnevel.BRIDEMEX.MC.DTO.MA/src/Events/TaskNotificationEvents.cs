using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.DTO.MA.Events
{
    /// <summary>
    /// A notification paired with the task instance id read from one of its arguments.
    /// </summary>
    public class TaskNotification<T>
    {
        public T AgentNotification { get; set; }
        public Guid TaskInstanceId { get; set; }
    }

    /// <summary>
    /// The Manager starts a task on an Agent with Task.Start(ownerClass, instanceId) and cancels it
    /// with Task.Cancel(instanceId); arguments are JSON texts.
    /// </summary>
    public static class TaskNotificationEvents
    {
        public const string TaskObserver = "Task";
        public const string StartOperation = "Start";
        public const string CancelOperation = "Cancel";

        public static bool IsStartTaskNotification(this AgentNotificationDTO i_notification)
        {
            return i_notification.ObserverClass == TaskObserver && i_notification.Operation == StartOperation;
        }

        public static bool IsCancelTaskNotification(this AgentNotificationDTO i_notification)
        {
            return i_notification.ObserverClass == TaskObserver && i_notification.Operation == CancelOperation;
        }

        public static IEnumerable<TaskNotification<T>> CombineTaskInstanceId<T>(this IEnumerable<T> i_notifications, Func<T, string> i_instanceIdArgument)
        {
            return i_notifications.Select(n => new TaskNotification<T>
            {
                AgentNotification = n,
                TaskInstanceId = Guid.Parse(JsonConvert.DeserializeObject<string>(i_instanceIdArgument(n)))
            });
        }
    }
}
