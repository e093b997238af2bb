using Selnevel.BRIDEMEX.MC.Agent.Router;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.MCAgent
{
    /// <summary>
    /// Routable "AgentAPI": this agent's record as the Manager holds it.
    /// </summary>
    public class AgentAPIController : AgentController
    {
        private const string PathGetAgent = "v1/" + RestApiPath.Agents + "/{0}";

        [Routable]
        public AgentDTO GetAgentInformation()
        {
            using (var client = new MaHttpClient())
            {
                return client.GetObjectOf<AgentDTO>(string.Format(PathGetAgent, GetAgentId()));
            }
        }

        public static string GetAgentId()
        {
            return Program.ConfigProvider.GetConfig("AgentId");
        }
    }
}
