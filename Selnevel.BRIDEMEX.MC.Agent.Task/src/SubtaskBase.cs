using Selnevel.BRIDEMEX.MC.Agent.Router;

namespace Selnevel.BRIDEMEX.MC.Agent.Task
{
    /// <summary>
    /// subtask for instance common property
    /// </summary>
    public abstract class SubtaskBase
    {
        /// <summary>
        /// Gos the specified i_subtask.
        /// </summary>
        /// <param name="i_subtask">The i_subtask.</param>
        public abstract SubtaskResult Go(Subtask i_subtask);

        /// <summary>
        /// access to router
        /// </summary>
        public Router.Routing Routing { get; internal set; }

        /// <summary>
        /// access to task information
        /// </summary>
        public TaskBase TaskBase { get; set; }

        /// <summary>
        /// utility access to DirectTaskBase.IsDirect
        /// </summary>
        protected bool IsDirect => this.TaskBase.IsDirect;
    }
}
