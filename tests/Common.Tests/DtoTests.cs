using System;
using System.Linq;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.DTO.MA.Events;
using Xunit;
using TaskStatus = Selnevel.BRIDEMEX.MC.DTO.MA.SubtaskInstanceDTO.TaskStatus;

namespace Common.Tests
{
    public class DtoTests
    {
        [Fact]
        public void SubtaskIsTerminatedOnlyInFinalStatuses()
        {
            var final = new[] { TaskStatus.CANCELED, TaskStatus.COMPLETED, TaskStatus.COMPLETED_PARTIAL, TaskStatus.COMPLETED_FAILED, TaskStatus.TIMEOUT };
            foreach (TaskStatus s in Enum.GetValues(typeof(TaskStatus)))
            {
                Assert.Equal(final.Contains(s), new SubtaskInstanceDTO { Status = s }.IsTerminated());
            }
        }

        [Fact]
        public void TaskNotificationsAreRecognisedAndCombinedWithTheirInstanceId()
        {
            var id = Guid.NewGuid();
            var start = new AgentNotificationDTO { ObserverClass = "Task", Operation = "Start", Arguments = new[] { JsonConvert.SerializeObject("Owner"), JsonConvert.SerializeObject(id.ToString()) } };
            var cancel = new AgentNotificationDTO { ObserverClass = "Task", Operation = "Cancel", Arguments = new[] { JsonConvert.SerializeObject(id.ToString()) } };
            Assert.True(start.IsStartTaskNotification());
            Assert.False(start.IsCancelTaskNotification());
            Assert.True(cancel.IsCancelTaskNotification());
            var combined = new[] { start }.CombineTaskInstanceId(n => n.Arguments[1]).Single();
            Assert.Same(start, combined.AgentNotification);
            Assert.Equal(id, combined.TaskInstanceId);
        }
    }
}
