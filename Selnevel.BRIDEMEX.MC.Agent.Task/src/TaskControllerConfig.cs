/*
 * Holds what TaskController takes from its host: the Routing it registers with, an optional config
 * provider used to persist the task list, and the function passed on as the thread sizer.
 */
using Selnevel.BRIDEMEX.MC.Commons.ConfigProvider;
using Selnevel.BRIDEMEX.MC.Agent.Router;
using System;

namespace Selnevel.BRIDEMEX.MC.Agent.Task
{
    public class TaskControllerConfig
    {
        public TaskControllerConfig(Routing router)
        {
            Routing = router;
        }

        public Routing Routing
        {
            get;
            set;
        }

        public IConfigProvider ConfigProvider
        {
            get;
            set;
        }

        public Func<int[]> ThreadsSizer
        {
            get;
            set;
        }
    }
}
