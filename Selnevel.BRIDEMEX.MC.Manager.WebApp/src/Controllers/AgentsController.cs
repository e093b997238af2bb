using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.ManagerCore.Plugin;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    /// <summary>
    /// Agents: created here with an activation message for activatorCui, which activates the
    /// agent through "activate/{id}" (the agent's Activator) and gets the agent's shared key back.
    /// </summary>
    [McWebApiHandleError]
    [RoutePrefix("api/v1/agents")]
    public class AgentsController : ApiController
    {
        public class ActivateResultContent
        {
            [JsonProperty(PropertyName = "key")]
            public string Key { get; set; }
        }

        [HttpGet]
        [Route("")]
        [Authorize(Roles = "Admin, Manager, API")]
        public IEnumerable<Agent> GetAgents()
        {
            using (var provider = new NodeProvider())
            {
                return provider.GetAgents().ToList();
            }
        }

        [HttpPost]
        [Route("")]
        [Authorize(Roles = "Admin, API")]
        public Agent AddAgent([FromBody] Agent i_agent)
        {
            using (var provider = new NodeProvider())
            {
                // The agent's scope (addresses, ranges, FQDNs) picks it for a device (GetAgentIdForDevice).
                return provider.AddAgent(new Agent { AgentId = Guid.NewGuid(), Name = i_agent?.Name, State = AgentDTO.AgentState.CREATED,
                    IPv4Addresses = i_agent?.IPv4Addresses ?? new List<long>(), IPv4AddressRanges = i_agent?.IPv4AddressRanges ?? new List<Commons.IPUtils.AddressRange>(), FQDNs = i_agent?.FQDNs ?? new List<string>() });
            }
        }

        [HttpGet]
        [Route("{id}/activation")]
        [Authorize(Roles = "Admin, API")]
        public string GetActivationMessage(Guid id)
        {
            using (var provider = new NodeProvider())
            {
                return provider.GenerateActivationMessage(id) ?? throw new McWebApiException(HttpStatusCode.NotFound, "agent not found or activated.");
            }
        }

        /// <summary>
        /// The activator's post: the activation key of a created agent gives the agent its shared
        /// key; the agent's address, ports and time zone are kept for the Manager's requests.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        [Route("activate/{id}")]
        public ActivateResultContent Activate(Guid id, [FromBody] AgentUpdateDTO i_agent)
        {
            using (var provider = new NodeProvider())
            {
                var key = i_agent?.Key == null ? new byte[0] : provider.ActivateAgent(id, i_agent.Key);
                if (key.Length == 0)
                {
                    throw new McWebApiException(HttpStatusCode.Forbidden, "activation failed.");
                }
                var agent = provider.GetAgent(id);
                agent.IPAddress = i_agent.IPAddress;
                agent.HttpsPort = i_agent.HttpsPort;
                agent.HttpPort = i_agent.HttpPort;
                agent.Timezone = i_agent.Timezone;
                provider.UpdateAgent(agent);
                provider.AddAudit(Helper.GetClientAddress(Request), Guid.Empty, id.ToString(),
                    Helper.AuditCategories.Agent, "Activate", "base", "audit.agent.activate", new List<string> { id.ToString() }, "");
                return new ActivateResultContent { Key = Convert.ToBase64String(key) };
            }
        }

        /// <summary>
        /// The agent's record, as the agent asks for its own (AgentAPIController.GetAgentInformation).
        /// </summary>
        [HttpGet]
        [Route("{id}")]
        [Authorize(Roles = "CCA")]
        public Agent GetAgent(Guid id)
        {
            using (var provider = new NodeProvider())
            {
                return provider.GetAgent(id) ?? throw new McWebApiException(HttpStatusCode.NotFound, "agent not found.");
            }
        }

        [HttpDelete]
        [Route("{id}")]
        [Authorize(Roles = "Admin, API")]
        public void DeleteAgent(Guid id)
        {
            using (var provider = new NodeProvider())
            {
                provider.DeleteAgent(id);
            }
        }

        /// <summary>
        /// Names of the plugins whose function is masked ("mask-functions"), the ones api/v1/plugins leaves out.
        /// </summary>
        public static string[] DisabledPluginNames()
        {
            var maskFunctions = Helper.DisabledFunctions();
            using (var pMgr = new PluginManager())
            {
                return pMgr.GetPlugins().Where(p => p.Function != null && maskFunctions.Contains(p.Function)).Select(p => p.Name).ToArray();
            }
        }

        /// <summary>
        /// The agent's versions without those of the disabled plugins.
        /// </summary>
        public static IDictionary<string, string> MaskDisabledPlugins(IDictionary<string, string> versions, string[] disabledPluginNames)
        {
            return versions?.Where(v => !disabledPluginNames.Contains(v.Key)).ToDictionary(v => v.Key, v => v.Value);
        }
    }
}
