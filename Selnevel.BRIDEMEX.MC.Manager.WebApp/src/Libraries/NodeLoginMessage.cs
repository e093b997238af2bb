/*
 * Produces login warnings for administrators only; users without the "Admin" role get none. At
 * most one warning is returned, and the check for an active agent runs before the check for
 * devices without an agent.
 */
using Selnevel.BRIDEMEX.MC.Account;
using Selnevel.BRIDEMEX.MC.Commons.DateTimeUtils;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Map;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Node.Model.Targets;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Selnevel.BRIDEMEX.MC.TaskControl.Model.Targets.ProvisioningQuery;
using Selnevel.BRIDEMEX.MC.Tasks;

using NLog;

using System;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries
{
	public class NodeLoginMessage : ManagerCore.ILoginMessage
	{
		public string[] GetMessage(string lang, string username)
		{
			using (var ap = new AccountProvider())
			{
				if (!ap.GetUser(username).Roles.Contains("Admin"))
				{
					return Array.Empty<string>();
				}
			}

			using (var np = new NodeProvider())
			{
				var agents = np.GetAgents(null);
				// All() is true for an empty list, so with no agents at all the no-active-agent
				// warning is returned and the device check never runs.
				if (agents.All(a => a.State != AgentDTO.AgentState.ACTIVE))
				{
					return new string[] { "Warning:" + L10N.X("base", "login-message.no-active-agent", lang) };
				}
				// A device whose AgentId is Guid.Empty is not attached to any agent.
				if (np.GetDevices(null).Any(d => d.AgentId == Guid.Empty))
				{
					return new string[] { "Warning:" + L10N.X("base", "login-message.devices-with-agent", lang) };
				}

				return Array.Empty<string>();
			}
		}
	}
}
