/*
 * Records one subtask's outcome: its task and subtask ids, a status code, an untyped result and a
 * target string. StatusToStatus turns a subtask instance's TaskStatus into that status code.
 */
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

        /// <summary>
        /// None is 0, so it is the value of Status on a new instance until a status is assigned.
        /// StatusToStatus never returns Warning or PartiallyFailed.
        /// </summary>
        public enum StatusCode
        {
            None = 0,
            Success = 1,
            Failed = 2,
            Exception = 3,
            Cancel = 4,
            Warning = 5,
            PartiallyFailed = 6
        }
        public StatusCode Status { get; set; }

        public Object Result { get; set; }

        public string Target { get; set; }

        public override string ToString()
        {
            // Result and Target are left out, and the enum prints by name, e.g. "TaskId=t1,
            // SubtaskId=s1, Status=Success".
            return string.Format("TaskId={0}, SubtaskId={1}, Status={2}", TaskId, SubtaskId, Status);
        }

        /// <summary>
        /// CANCELING counts as cancelled and TIMEOUT as an exception; any status not listed maps to None.
        /// </summary>
        public static StatusCode StatusToStatus(SubtaskInstanceDTO.TaskStatus status)
        {
            switch (status)
            {
                case SubtaskInstanceDTO.TaskStatus.COMPLETED:
                    return StatusCode.Success;
                case SubtaskInstanceDTO.TaskStatus.CANCELED:
                case SubtaskInstanceDTO.TaskStatus.CANCELING:
                    return StatusCode.Cancel;
                // COMPLETED_FAILED maps to Failed, which is a different code from the Exception
                // used for TIMEOUT.
                case SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED:
                    return StatusCode.Failed;
                case SubtaskInstanceDTO.TaskStatus.TIMEOUT:
                    return StatusCode.Exception;
                default:
                    return StatusCode.None;
            }
        }
    }
}
