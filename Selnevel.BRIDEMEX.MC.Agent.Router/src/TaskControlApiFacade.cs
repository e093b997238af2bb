namespace Selnevel.BRIDEMEX.MC.Agent.Router
{
    public static class TaskControlApiFacade
    {
        //API to start task control
        public static void StartTask(string i_class, string i_taskId)
        {
            Routing.Instance.ActionCall(TaskControlAPI, "Start", i_class, i_taskId);
        }

        //API to stop task
        public static void StopTask(string i_taskId)
        {
            // The routed action is named "Cancel", not "Stop".
            Routing.Instance.ActionCall(TaskControlAPI, "Cancel", i_taskId);
        }

        //API to update task status
        public static void UpdateTask(string i_taskIdOrName, string i_item)
        {
            Routing.Instance.ActionCall(TaskControlAPI, "Update", i_taskIdOrName, i_item);
        }

        /// <summary>
        /// The task handler must be registered under this name; every call in this class is routed
        /// to it.
        /// </summary>
        private const string TaskControlAPI = "Task";
    }
}
