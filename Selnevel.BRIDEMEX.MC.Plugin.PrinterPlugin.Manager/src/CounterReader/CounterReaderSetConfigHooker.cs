/*
 * Watches configuration writes and, when the counter-read interval changes, tells agents to update
 * the counter reader task.
 */
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.CounterReader
{
    public class CounterReaderSetConfigHooker : ISetConfigHooker
    {
        public void Hook(string owner, string key, string value)
        {
            // Other owners or keys are ignored, and the new value is not forwarded: agents receive
            // only the task and setting names, each JSON-encoded.
            if (owner == "CounterRead" && key == "interval")
            {
                TaskControlProvider.SendAgentNotifications("Task", "Update", new string[]
                {
                    JsonConvert.SerializeObject("PrinterCounterReader"),
                    JsonConvert.SerializeObject("interval")
                });
            }
        }
    }
}
