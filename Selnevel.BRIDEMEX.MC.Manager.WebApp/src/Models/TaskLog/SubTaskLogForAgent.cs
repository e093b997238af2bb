/*
 * Per-agent subtask log row that adds the agent name, serialized as agentName and empty by
 * default.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.TaskLog
{
    public class SubTaskLogForAgent : SubTaskLogViewModel
    {
       [JsonProperty("agentName")]
       public string AgentName { get; set; } = string.Empty;

       public SubTaskLogForAgent(TaskControl.Model.SubtaskInstance subtask): base(subtask)
       {
            
       }
    }
}
