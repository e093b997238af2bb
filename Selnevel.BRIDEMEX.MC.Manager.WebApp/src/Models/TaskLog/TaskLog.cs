/*
 * Task list row that copies a task instance and adds flags for the UI. The constructor copies the
 * task's fields one by one but sets Contents to an empty string, so the task contents are not
 * copied into the row. The caller supplies Editable and Viewable. Recoverable is not set here and
 * keeps its default of false until it is assigned. The three flags are serialized as editable,
 * viewable and recoverable.
 */
using Newtonsoft.Json;
using System.Linq.Expressions;
using System;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.DBModel;
using Selnevel.BRIDEMEX.MC.DataAccess.Develop;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;


namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.TaskLog
{
    public class TaskLog : TaskControl.Model.TaskInstance
    {
        [JsonProperty("editable")]
        public bool Editable { get; set; }

        [JsonProperty("viewable")]
        public bool Viewable { get; set; }

        [JsonProperty("recoverable")]
        public bool Recoverable { get; set; }


        public TaskLog(TaskControl.Model.TaskInstance task, bool editable, bool viewable)
        {
            this.Name = task.Name;
            this.OwnerClass = task.OwnerClass;
            this.Status = task.Status;
            this.TaskId = task.TaskId;
            this.InstanceId = task.InstanceId;
            this.Target = task.Target;
            this.EndedDate = task.EndedDate;
            this.Contents = string.Empty;
            this.UseTargetTZ = task.UseTargetTZ;
            this.LocalDate = task.LocalDate;
            this.Result = task.Result;
            this.CreatedDate = task.CreatedDate;
            this.Type = task.Type;
            this.TargetSelection = task.TargetSelection;
            this.ParentInstanceId = task.ParentInstanceId;
            this.Editable = editable;
            this.Viewable = viewable;
        }
    }
}
