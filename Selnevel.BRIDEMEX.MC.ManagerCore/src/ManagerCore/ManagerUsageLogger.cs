/*
 * Gathers usage statistics from several providers and writes each one through the base
 * UsageLogger's Write under a section name. Log runs the sections in a fixed order, and each
 * section opens and disposes its own provider. The agent, device and device-group sections share
 * one NodeProvider. Each section is written as serialized JSON, except Regions, which writes a
 * plain number. An exception in one section stops the sections after it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;

using Selnevel.BRIDEMEX.MC.Manager.Usage;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.Account;
using Selnevel.BRIDEMEX.MC.ManagerCore.Plugin;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.ManagerCore
{
    public class ManagerUsageLogger : UsageLogger
    {
        public override void Log()
        {
            Tasks();
            Users();
            Nodes();
            Credentials();
            Plugins();
            Regions();
        }
        private void Tasks()
        {
            using (var plp = new TaskControlProvider())
            {
                Write("Tasks", JsonConvert.SerializeObject(plp.GetUsage()));
            }
        }

        private void Users()
        {
            using (var plp = new AccountProvider())
            {
                Write("Users", JsonConvert.SerializeObject(plp.GetUserUsage()));
            }
        }

        private void Nodes()
        {
            using (var nodeProvider = new NodeProvider())
            {
                Agents(nodeProvider);
                Devices(nodeProvider);
                DeviceGroups(nodeProvider);
            }
        }

        private void Agents(NodeProvider provider)
        {
            var agents = provider.GetAgentUsage();
            var buffer = provider.GetAgents(null);
            // Adds a "local" entry to the provider's agent usage: the number of active agents
            // whose address is a loopback address. It overwrites any "local" value the provider
            // already returned.
            agents["local"] = buffer.Count(a => a.State == AgentDTO.AgentState.ACTIVE && IPAddress.IsLoopback(a.IPAddress));
            Write("Agents", JsonConvert.SerializeObject(agents));
        }

        private void Devices(NodeProvider provider)
        {
            Write("Devices", JsonConvert.SerializeObject(provider.GetDeviceUsage()));
        }
        private void DeviceGroups(NodeProvider provider)
        {
            Write("DeviceGroups", JsonConvert.SerializeObject(provider.GetDeviceGroupUsage()));
        }

        private void Plugins()
        {
            var pm = new PluginManager();
            var list = pm.GetPlugins();
            // ToDictionary throws if two plugins share a name, which would also skip the Regions
            // section.
            var plugins = list.ToDictionary(p => p.Name, p => p.Version);
            Write("Plugins", JsonConvert.SerializeObject(plugins));
        }

        private void Credentials()
        {
            var credentials = new Dictionary<string, int>();

            using (var nodeProvider = new NodeProvider())
            {
                var counters = nodeProvider.GetDeviceDefaultCredentials();

                foreach (var credential in counters)
                {
                    // The key joins protocol and privilege with a hyphen, so credentials sharing
                    // both add to one counter; for example, three such credentials give that key a
                    // count of 3.
                    var key = credential.Protocol + "-" + credential.Privilege.ToString();

                    if (!credentials.ContainsKey(key))
                    {
                        credentials.Add(key, 1);
                    }
                    else
                    {
                        credentials[key] += 1;
                    }
                }
            }

            Write("Credentials", JsonConvert.SerializeObject(credentials));
        }

        private void Regions()
        {

            using (var nodeProvider = new NodeProvider())
            {
                var regions = nodeProvider.GetRegions(null).Count();
                Write("Regions", regions.ToString());
            }
        }
    }
}
