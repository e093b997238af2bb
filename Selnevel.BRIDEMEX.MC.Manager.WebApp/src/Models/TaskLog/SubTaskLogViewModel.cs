/*
 * Base class for subtask log rows; it wraps a subtask and exposes it as subtaskInstance. The
 * constructor changes the passed subtask in place. EndedDate is kept only for COMPLETED,
 * COMPLETED_PARTIAL, COMPLETED_FAILED, TIMEOUT or RUNNING, and is set to null for every other
 * status.
 */
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.TaskLog
{
    public abstract class SubTaskLogViewModel
    {
        protected SubTaskLogViewModel(SubtaskInstance subtask)
        {
            SubtaskInstance = subtask;
            SubtaskInstance.EndedDate = IsSubTaskEnded(subtask) || subtask.Status == SubtaskInstanceDTO.TaskStatus.RUNNING ? subtask.EndedDate : null;
        }

        [JsonProperty(PropertyName="subtaskInstance")]
        public SubtaskInstance SubtaskInstance { get; private set; }

        /// <summary>
        /// Covers the finished statuses only; the constructor checks RUNNING separately.
        /// </summary>
        private bool IsSubTaskEnded(SubtaskInstance subtask)
        {
            if ((subtask.Status == SubtaskInstanceDTO.TaskStatus.COMPLETED)
                || (subtask.Status == SubtaskInstanceDTO.TaskStatus.COMPLETED_PARTIAL)
                || (subtask.Status == SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED)
                || (subtask.Status == SubtaskInstanceDTO.TaskStatus.TIMEOUT))
            {
                return true;
            }

            return false;
        }
    }
}
