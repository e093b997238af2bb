using System;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;

// ReSharper disable CheckNamespace

namespace Selnevel.BRIDEMEX.MC.Node
{
    // Invoke all OnAgentChange in this assembly and the extensions assemblies.
    // This class must reside in the DP assembly.
    // DO NOT access this class from another assembly (e.g. the DB assembly).
    internal static class OnAgentChangeInvoker
    {
        /// <summary>
        /// Extension implementations are created by name on every notification, so no extension
        /// instance is shared between calls.
        /// </summary>
        private static InstanceFactory<IOnAgentChange> s_onAgentChanges = new InstanceFactory<IOnAgentChange>();

        /// <summary>
        /// The built-in handler runs first and reassigns devices before any extension sees the
        /// update. An exception there stops the extensions from being invoked.
        /// </summary>
        public static void OnAgentUpdate(Guid agentId)
        {
            new OnAgentChange().OnAgentUpdate(agentId);
            // load and invoke implementation from extensions  
            foreach (var name in s_onAgentChanges.Names)
            {
                s_onAgentChanges.Create(name).OnAgentUpdate(agentId);
            }
        }

        /// <summary>
        /// Same ordering as OnAgentUpdate: built-in reassignment, then each extension in the order
        /// of Names.
        /// </summary>
        public static void OnAgentAdd(Guid agentId)
        {
            new OnAgentChange().OnAgentAdd(agentId);
            // load and invoke implementation from extensions  
            foreach (var name in s_onAgentChanges.Names)
            {
                s_onAgentChanges.Create(name).OnAgentAdd(agentId);
            }
        }

        /// <summary>
        /// Built-in reassignment runs after the agent is gone, then each extension is told of the
        /// delete.
        /// </summary>
        public static void OnAgentDelete(Guid agentId)
        {
            new OnAgentChange().OnAgentDelete(agentId);
            // load and invoke implementation from extensions  
            foreach (var name in s_onAgentChanges.Names)
            {
                s_onAgentChanges.Create(name).OnAgentDelete(agentId);
            }
        }
    }

    internal class OnAgentChange
    {
        /// <summary>
        /// A fresh NodeProvider is opened and disposed for each event, so every reassignment runs
        /// against its own context.
        /// </summary>
        private void AssignDeviceToAgent()
        {
            using (var nodeProvider = new NodeProvider())
            {
                nodeProvider.AssignDeviceToAgent();
            }
        }

        /// <summary>
        /// The agent id is ignored; any agent change triggers a full reassignment of all devices.
        /// </summary>
        public void OnAgentAdd(Guid agentId)
        {
            AssignDeviceToAgent();
        }

        public void OnAgentDelete(Guid agentId)
        {
            AssignDeviceToAgent();
        }

        public void OnAgentUpdate(Guid agentId)
        {
            AssignDeviceToAgent();
        }
    }
}
