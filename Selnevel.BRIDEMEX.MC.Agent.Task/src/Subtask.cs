using NLog;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Agent.Task
{
    /// <summary>
    /// subtask style object
    /// </summary>
    public sealed class Subtask
    {
        /// <summary>
        /// Subtask describes one unit of work; its contents are kept as JSON text.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="i_taskId"></param>
        /// <param name="i_subtaskId"></param>
        /// <param name="i_name"></param>
        /// <param name="i_target"></param>
        /// <param name="i_contents"></param>
        /// <param name="i_status"></param>
        public Subtask(
            string i_taskId,
            string i_subtaskId,
            string i_name,
            string i_target,
            object i_contents,
            SubtaskResult.StatusCode i_status
        )
        {
            TaskId = i_taskId;
            SubtaskId = i_subtaskId;
            Name = i_name;
            Target = i_target;
            // Contents are serialized at once, so later changes to the passed object have no
            // effect.
            Contents = JsonConvert.SerializeObject(i_contents);
            Status = i_status;
            logger.Info("Create Subtask: taskId={0}, subtaskId={1}, name={2}, target={3}, status={4}", TaskId, SubtaskId, Name, Target, Status);
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="i_taskId"></param>
        /// <param name="i_subtaskId"></param>
        /// <param name="i_name"></param>
        /// <param name="i_target"></param>
        /// <param name="i_contents"></param>
        public Subtask(
            string i_taskId,
            string i_subtaskId,
            string i_name,
            string i_target,
            object i_contents
        )
        {
            TaskId = i_taskId;
            SubtaskId = i_subtaskId;
            Name = i_name;
            Target = i_target;
            Contents = JsonConvert.SerializeObject(i_contents);
            // Status keeps its default value in this constructor.
            logger.Info("Create Subtask: taskId={0}, subtaskId={1}, name={2}, target={3}, status={4}", TaskId, SubtaskId, Name, Target, Status);
        }
        /// <summary>
        /// task id
        /// </summary>
        public string TaskId { get; private set; }
        /// <summary>
        /// subtask id
        /// </summary>
        public string SubtaskId { get; private set; }
        /// <summary>
        /// subtask target
        /// </summary>
        public string Target { get; set; }
        /// <summary>
        /// subtask name
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// subtask content
        /// </summary>
        public string Contents { get; private set; }
        /// <summary>
        /// subtask status
        /// </summary>
        public SubtaskResult.StatusCode Status { get; set; }

        /// <summary>
        /// stringify
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("taskId={0}, subtakId={1}, subtaskName={2}, target={3}",
                                        TaskId, SubtaskId, Name, Target);
        }
    }
}
