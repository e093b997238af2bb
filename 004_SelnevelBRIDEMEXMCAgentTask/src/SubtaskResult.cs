using System;
using System.Threading.Tasks;
using SubtaskInstanceDTO = Selnevel.BRIDEMEX.MC.DTO.MA.SubtaskInstanceDTO;

namespace Selnevel.BRIDEMEX.MC.Agent.Task
{
    /// <summary>
    /// Outcome of one subtask, reported back to its task.
    /// </summary>
    public class SubtaskResult
    {
        public string TaskId { get; set; }
        public string SubtaskId { get; set; }

        public enum StatusCode
        {
            None = 0,
            OK = 1,
            Error = 2,
            Exception = 3,
            Cancel = 4
        }
        public StatusCode Status { get; set; }

        public Object Result { get; set; }

        public string Target { get; set; }

        public override string ToString()
        {
            return string.Format("TaskId={0}, SubtaskId={1}, Status={2}", TaskId, SubtaskId, Status);
        }

        /// <summary>
        /// Suspended counts as cancelled; any status not listed maps to None.
        /// </summary>
        public static StatusCode StatusToStatus(SubtaskInstanceDTO.TaskStatus status)
        {
            switch (status)
            {
                case SubtaskInstanceDTO.TaskStatus.Succeed:
                    return StatusCode.OK;
                case SubtaskInstanceDTO.TaskStatus.Cancelled:
                case SubtaskInstanceDTO.TaskStatus.Suspended:
                    return StatusCode.Cancel;
                case SubtaskInstanceDTO.TaskStatus.Failure:
                    return StatusCode.Error;
                case SubtaskInstanceDTO.TaskStatus.Exception:
                    return StatusCode.Exception;
                default:
                    return StatusCode.None;
            }
        }
    }
}
