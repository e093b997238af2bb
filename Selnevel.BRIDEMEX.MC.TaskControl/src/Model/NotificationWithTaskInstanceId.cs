/*
 * Pairs agent notifications with the task instance they refer to. It also adds extension checks
 * that classify a notification as a task notification, a task cancel or a task start. The checks
 * compare ObserverClass and Operation, ignoring case, against fixed lowercase names.
 * CombineTaskInstanceId uses a selector from the caller to pull a JSON-encoded id out of each
 * notification, and keeps only the pairs whose id is not empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.TaskControl.Model
{
    public class NotificationWithTaskInstanceId
    {
        public Guid TaskInstanceId { get; set; }

        public AgentNotification AgentNotification { get; set; }
    }

    public static class AgentNotificationExtension
    {
        private const string OwnerClass = "task";
        private const string CancelOperation = "cancel";
        private const string StartOperation = "start";

        public static bool IsTaskNotification(this AgentNotification notification)
        {
            // ToLowerInvariant throws on a null ObserverClass, so each check needs it set. A value
            // such as "Task" or "TASK" matches "task".
            return notification.ObserverClass.ToLowerInvariant() == OwnerClass;
        }

        public static bool IsCancelTaskNotification(this AgentNotification notification)
        {
            return notification.ObserverClass.ToLowerInvariant() == OwnerClass &&
                    notification.Operation.ToLowerInvariant() == CancelOperation;
        }

        public static bool IsStartTaskNotification(this AgentNotification notification)
        {
            return notification.ObserverClass.ToLowerInvariant() == OwnerClass &&
                    notification.Operation.ToLowerInvariant() == StartOperation;
        }

        public static IEnumerable<NotificationWithTaskInstanceId> CombineTaskInstanceId(
            this IEnumerable<AgentNotification> sources, Func<AgentNotification, string> instanceIdSelector)
        {
            // The selector must return a JSON string literal holding a GUID. DeserializeObject
            // strips the quotes and Guid.Parse reads the rest. The query is lazy, so a malformed
            // value throws only when the result is enumerated, not when this method is called.
            // Pairs whose id equals Guid.Empty are filtered out.
            return sources.Select(n => new NotificationWithTaskInstanceId
            {
                TaskInstanceId = Guid.Parse(JsonConvert.DeserializeObject<string>(instanceIdSelector(n))),
                AgentNotification = n
            }).Where(n => n.TaskInstanceId != Guid.Empty);
        }
    }
}
