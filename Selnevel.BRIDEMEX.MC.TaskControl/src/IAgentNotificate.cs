/*
 * Declares the storage operations for agent notifications. It can list them all or grouped by
 * agent id, add one, or add one per agent from an observer, operation and arguments. It deletes
 * them by id, by a cut-off time, or for agents that are not active.
 */
using System;
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Selnevel.BRIDEMEX.MC.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.TaskControl
{
    public interface IAgentNotificate
    {
        #region 1. low-level repository APIs

        IEnumerable<AgentNotification> GetAgentNotifications();

        /// <summary>
        /// key is agent id
        /// </summary>
        /// <returns></returns>
        IDictionary<Guid, ICollection<AgentNotification>> GetAgentNotificationsGroupByAgent();

        AgentNotification AddAgentNotification(AgentNotification i_notification);

        void AddAgentNotifications(IEnumerable<Guid> i_agents, string i_observer, string i_op, params string[] i_arguments);

        void DeleteAgentNotification(Guid i_id);

        void PurgeAgentNotifications(DateTime i_epoc);

        void DeleteAgentNotificationsForNotActiveAgents();
        #endregion

    }
}
