/*
 * Two action filters check a posted task argument before the action runs. A null or wrongly typed
 * argument sets a 400 response, which stops the action from running. A task with no schedule is
 * given a UTC schedule with no recurrence that starts one minute ahead.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Selnevel.BRIDEMEX.MC.Commons.DateTimeUtils;

using NLog;

using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Map;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Task;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ScheduledTaskFilterAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            // The action must declare a parameter named "task"; a null value, or one that is not a
            // ScheduledTask, gives null here.
            var task = actionContext.ActionArguments["task"] as ScheduledTask;
            if (task == null)
            {
                actionContext.Response = new HttpResponseMessage(HttpStatusCode.BadRequest);
            }


            // The null check is repeated because setting Response above does not return from this
            // method.
            if (task != null && task.Schedule == null)
            {
                task.Schedule = MakeExecNowSchedule();
                actionContext.ActionArguments["task"] = task;
            }

            base.OnActionExecuting(actionContext);
        }

        /// <summary>
        /// Recurrence is left null, and the start is the current UTC time passed through
        /// DateTimeExtentions.ClearSecond, plus one minute, with its kind marked as Utc.
        /// </summary>
        private static TaskSchedule MakeExecNowSchedule()
        {
            return new TaskSchedule
            {
                Timezone = TimeZoneInfo.Utc,
                Recurrence = null,
                StartDate = DateTime.SpecifyKind(DateTimeExtentions.ClearSecond(DateTime.UtcNow).AddMinutes(1), DateTimeKind.Utc)
            };
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ScheduledTaskWithTargetsFilterAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            var taskWithTargets = actionContext.ActionArguments["taskWithTargets"] as ScheduledTaskWithTargetsAndRegionsDto;

            if (taskWithTargets == null || taskWithTargets.ScheduledTaskAndTargets == null)
            {
                actionContext.Response = new HttpResponseMessage(HttpStatusCode.BadRequest);
            }

            // Each level of the nested DTO is checked for null before the schedule is filled in; a
            // null inner ScheduledTask passes through without a 400 response.
            if (taskWithTargets != null && taskWithTargets.ScheduledTaskAndTargets != null && taskWithTargets.ScheduledTaskAndTargets.ScheduledTask !=null && taskWithTargets.ScheduledTaskAndTargets.ScheduledTask.Schedule == null)
            {
                taskWithTargets.ScheduledTaskAndTargets.ScheduledTask.Schedule = MakeExecNowSchedule();
                actionContext.ActionArguments["taskWithTargets"] = taskWithTargets;
            }

            base.OnActionExecuting(actionContext);
        }

        private static TaskSchedule MakeExecNowSchedule()
        {
            return new TaskSchedule
            {
                Timezone = TimeZoneInfo.Utc,
                Recurrence = null,
                StartDate = DateTime.SpecifyKind(DateTimeExtentions.ClearSecond(DateTime.UtcNow).AddMinutes(1), DateTimeKind.Utc)
            };
        }
    }
}
