using Selnevel.BRIDEMEX.MC.Agent.Router;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.MCAgent.Plugins;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Selnevel.BRIDEMEX.MC.MCAgent.ServiceAPI
{
    /// <summary>
    /// Agent service APIs - /api/v1/services
    /// </summary>
    public class ServiceController : AgentController
    {
        /// <summary>
        /// Restart agent service - /api/v1/services/Restart
        /// </summary>
        [Routable]
        public void Restart()
        {
            // if normal, updater.exe will call McAgent.exe, so using Task here
            Task.Factory.StartNew(() => CallUpdater(" --restart"));
        }

        /// <summary>
        /// Stop agent service - /api/v1/services/Stop
        /// </summary>
        [Routable]
        public void Stop()
        {
            // if normal, updater.exe will call McAgent.exe, so using Task here
            Task.Factory.StartNew(() => CallUpdater(" --stop"));
        }

        /// <summary>
        /// Runs on a worker task so the HTTP call can return before the updater stops this process.
        /// </summary>
        private void CallUpdater(string arg)
        {
            // The one-second delay gives the response time to reach the caller.
            Thread.Sleep(1000);
            PluginInstaller.CallUpdater(AppDomain.CurrentDomain.BaseDirectory, arg);
        }
    }
}
