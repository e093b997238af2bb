/*
 * Builds the table settings for a grid of agents, each paired with the number of devices assigned
 * to it. The constructor registers a data source that loads agents and devices from a
 * NodeProvider, adjusts each agent, builds one row per agent and applies the incoming query to
 * those rows. It then declares nine columns, of which only the name is shown by default.
 */
using System;
using System.Linq.Expressions;
using System.Net;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Agent
{
    public class AgentWithDeviceCountTableSettings : TableSettings<AgentWithDeviceCount, AgentWithDeviceCount>
    {
        /// <summary>
        /// Agent with device count table settings constructor.
        /// </summary>
        /// <param name="Language">name of default language</param>
        public AgentWithDeviceCountTableSettings(string Language) : base(Language, "base")
        {
            DataFrom<NodeProvider>((query, provider) =>
            {
                // Each disabled plugin name gets the "-agent" suffix so it has the same form as
                // the keys in an agent's Versions map, such as "base-agent"; plugin "x" becomes
                // "x-agent".
                var disabledPluginNames = AgentsController.DisabledPluginNames().Select(n => n + "-agent").ToArray();
                var agents = provider.GetAgents(null).ToList();
                agents.ForEach(a =>
                {
                    // Local agents get the loopback address, overwriting the address on the loaded
                    // agent object.
                    if (a.IsLocal)
                    {
                        a.IPAddress = IPAddress.Loopback;
                    }
                    a.Versions = AgentsController.MaskDisabledPlugins(a.Versions, disabledPluginNames);
                });
                // Devices with an empty AgentId are dropped, and grouping yields one count per
                // agent id.
                var counts = provider
                    .GetDevices(null)
                    .Where(d => d.AgentId != Guid.Empty)
                    .GroupBy(d => d.AgentId)
                    .Select(g => new { Agent = g.Key, Count = g.Count() }).ToList();
                // Agents without devices get 0 through the null fallback. A missing "base-agent"
                // entry gives Version() (0.0), while a malformed one makes new Version throw. The
                // query runs on these in-memory rows, so it can use the computed Count and
                // Version.
                return agents
                    .Select(a => new AgentWithDeviceCount
                    {
                        Agent = a,
                        Count = counts.FirstOrDefault(c => c.Agent == a.AgentId)?.Count ?? 0,
                        Version = (a.Versions != null && a.Versions.ContainsKey("base-agent")) ? new Version(a.Versions["base-agent"]) : new Version()
                    }).AsQueryable().ExecuteQuery(query).ToList();
            });

            // Column 3 displays the raw Versions map but its query uses the parsed Version, so
            // ordering compares versions numerically.
            Table(
            // 0
            Column(Agent => Agent.Agent.Name, X("agent.name"), Id: "name", Query: Query(Agent => Agent.Agent.Name, Filter: null)),

            // 1
            Column(Agent => Agent.Agent.AgentId, X("agent.agentId"), Show: false),

            // 2
            Column(Agent => Agent.Agent.State, X("agent.state"), Show: false, Id: "state", Query: Query(Agent => Agent.Agent.State, Filter: null)),

            // 3
            Column(Agent => Agent.Agent.Versions, X("agent.version"), Show: false, Id: "versions", Query: Query(Agent => Agent.Version, Filter: null)),

            // 4
            Column(Agent => Agent.Agent.Status, X("agent.status"), Show: false, Id: "status", Query: Query(Agent => Agent.Agent.Status, Filter: null)),

            // 5
            Column(Agent => Agent.Agent.IPAddress, X("agent.ipAddress"), Show: false, Id: "ipAddress"),

            // 6
            Column(Agent => Agent.Agent.Timezone, X("agent.timezone"), Show: false, Query: Query(Agent => Agent.Agent.Timezone, Filter: null)),

            // 7
            Column(Agent => Agent.Agent.LastModified, X("common.label.lastModified"), Show: false, Id: "lastModified", Query: Query(Agent => Agent.Agent.LastModified, Filter: null)),
          
            // 8
            Column(Agent => Agent.Count, X("common.label.numOfDevices"), Show: false, Id: "counts", Query: Query(Agent => Agent.Count, Filter: null))
            );
        }
    }
}
